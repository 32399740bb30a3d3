<%@ Page Language="C#" %>
<%-- Stand-in for the maker's installed web application: the wake-up page counts each call in App_Data/wakeups.txt. --%>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        string directory = Server.MapPath("~/App_Data");
        System.IO.Directory.CreateDirectory(directory);
        System.IO.File.AppendAllText(System.IO.Path.Combine(directory, "wakeups.txt"), DateTime.Now.ToString("s") + Environment.NewLine);
        Response.Write("awake");
    }
</script>
