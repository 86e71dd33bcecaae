<%@ WebService Language="C#" Class="Dorvatro.Dorvatro" %>
