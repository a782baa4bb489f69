<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="MemoryStats.aspx.cs" Inherits="WebSite.Admin.MemoryStats" %>
<!DOCTYPE html>
<html lang="fr">
<head runat="server">
    <meta charset="utf-8" />
    <title>Mémoire</title>
    <link href="/admin/css/admin.css" rel="stylesheet" />
</head>
<body>
    <form id="form1" runat="server">
        <main>
            <h1>Mémoire</h1>
            <table>
                <tr><th>Mémoire gérée (Mo)</th><td><%= GC.GetTotalMemory(false) / 1048576 %></td></tr>
                <tr><th>Mémoire du processus (Mo)</th><td><%= System.Diagnostics.Process.GetCurrentProcess().WorkingSet64 / 1048576 %></td></tr>
                <tr><th>Collectes (gén. 0 / 1 / 2)</th><td><%= GC.CollectionCount(0) %> / <%= GC.CollectionCount(1) %> / <%= GC.CollectionCount(2) %></td></tr>
                <tr><th>Démarrage du processus</th><td><%= System.Diagnostics.Process.GetCurrentProcess().StartTime %></td></tr>
            </table>
        </main>
    </form>
</body>
</html>
