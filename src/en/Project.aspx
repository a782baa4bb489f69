<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="../fr/Project.aspx.cs" Inherits="WebSite.Fr.Project" MasterPageFile="~/fr/MP.Master" %>
<asp:Content ContentPlaceHolderID="cp" runat="server">
    <div id="project"><h1 id="projectTitle"></h1><div id="projectDescription"></div></div>
    <nav><a id="projectPrevious"></a> <a id="projectNext"></a></nav>
    <script>
        if (typeof _project !== 'undefined') {
            document.getElementById('projectTitle').textContent = (document.documentElement.lang === 'en' ? _project.Title.En : _project.Title.Fr) || '';
            document.getElementById('projectDescription').innerHTML = (document.documentElement.lang === 'en' ? _project.Description.En : _project.Description.Fr) || '';
        }
        [['projectPrevious', typeof _projectPrevious !== 'undefined' ? _projectPrevious : null, '« '], ['projectNext', typeof _projectNext !== 'undefined' ? _projectNext : null, ' »']].forEach(function (l) {
            if (l[1]) { var a = document.getElementById(l[0]); a.href = l[1].a; a.textContent = l[2] === '« ' ? '« ' + l[1].c : l[1].c + ' »'; }
        });
    </script>
</asp:Content>
