<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Desktop.aspx.cs" Inherits="TalreFen.Forms.Desktop" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <meta charset="utf-8" />
    <title></title>
    <script type="text/javascript">
        // Adds a tab with that title to tabPanel, marked with the screen's id and the session.
        function loadTab(id, title, sessionId) {
            var tab = document.createElement('div');
            tab.className = 'x-tab';
            tab.setAttribute('data-screen', id);
            tab.setAttribute('data-session', sessionId);
            tab.appendChild(document.createTextNode(title));
            document.getElementById('tabPanel').appendChild(tab);
        }

        window.setTitle = function (text) {
            document.title = text;
        };

        // The message box's callback: acknowledges the message to the server.
        function sendAck(button) {
            __doPostBack('__Page', 'Message.Ack');
        }

        // The prompt's callback: sends the answer to the server.
        function sendAnswer(button, text) {
            __doPostBack('__Page', 'Question.Answer\u00fd' + text);
        }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <ext:Viewport ID="pnlView" runat="server">
            <Items>
                <ext:Panel ID="pnlWorkspace" runat="server">
                    <Items>
                        <ext:Toolbar ID="Toolbar" runat="server">
                            <Items>
                                <ext:Button ID="btnSettings" runat="server" Text="Settings" />
                                <ext:ToolbarSeparator ID="ToolbarSeparator4" runat="server" />
                                <ext:Button ID="btnLogoff" runat="server" Text="Log off">
                                    <DirectEvents>
                                        <Click OnEvent="Logoff" />
                                    </DirectEvents>
                                </ext:Button>
                            </Items>
                        </ext:Toolbar>
                        <ext:Toolbar ID="Workbar" runat="server" />
                        <ext:TabPanel ID="tabPanel" runat="server">
                            <Items>
                                <ext:Panel ID="pnlDashboard" runat="server" Title="Dashboard" />
                            </Items>
                        </ext:TabPanel>
                        <ext:StatusBar ID="StatusBar" runat="server">
                            <Items>
                                <ext:ToolbarFill ID="ToolbarFill1" runat="server" />
                                <ext:ToolbarTextItem ID="tItemUser" runat="server" />
                                <ext:ToolbarSeparator ID="ToolbarSeparator2" runat="server" />
                                <ext:ToolbarTextItem ID="tItemAccount" runat="server" />
                                <ext:ToolbarSeparator ID="ToolbarSeparator5" runat="server" />
                                <ext:ToolbarTextItem ID="tItemDate" runat="server" />
                                <ext:ToolbarSeparator ID="ToolbarSeparator3" runat="server" />
                                <ext:ToolbarTextItem ID="tItemVersion" runat="server" />
                                <ext:ToolbarSeparator ID="ToolbarSeparator1" runat="server" />
                                <ext:ToolbarTextItem ID="tItemCompany" runat="server" />
                            </Items>
                        </ext:StatusBar>
                    </Items>
                </ext:Panel>
            </Items>
        </ext:Viewport>
        <asp:HiddenField ID="hdnMenu" runat="server" />
    </form>
</body>
</html>
