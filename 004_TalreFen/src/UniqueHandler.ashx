<%@ WebHandler Language="C#" Class="TalreFen.UniqueHandler" %>
