<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Default.aspx.cs" Inherits="TalreFen.Default" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title></title>
</head>
<body>
    <form id="Form1" runat="server">
        <ext:ResourceManager ID="ResourceManager1" runat="server" />
        <ext:Viewport ID="pnlView" runat="server">
            <Items>
                <ext:Window ID="LoginWindow" runat="server">
                    <Items>
                        <ext:TextField ID="txtUsername" runat="server" FieldLabel="User" />
                        <ext:TextField ID="txtPassword" runat="server" FieldLabel="Password" InputType="Password" />
                        <ext:TextField ID="txtHost" runat="server" FieldLabel="Host" />
                        <ext:ComboBox ID="cmbServerType" runat="server" FieldLabel="Type" />
                        <ext:Button ID="btnLogin" runat="server" Text="Login">
                            <DirectEvents>
                                <Click OnEvent="btnLogin_Click">
                                    <ExtraParams>
                                        <ext:Parameter Name="Width" Value="window.innerWidth" Mode="Raw" />
                                        <ext:Parameter Name="Height" Value="window.innerHeight" Mode="Raw" />
                                    </ExtraParams>
                                </Click>
                            </DirectEvents>
                        </ext:Button>
                    </Items>
                </ext:Window>
            </Items>
        </ext:Viewport>
    </form>
</body>
</html>
