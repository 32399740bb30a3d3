<%@ Page Language="C#" %>
<%-- Stand-in for the maker's installed web application: the setup page keeps the posted package as App_Data/publishing.pkg and says what it got. --%>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        byte[] package = Request.BinaryRead(Request.TotalBytes);
        string directory = Server.MapPath("~/App_Data");
        System.IO.Directory.CreateDirectory(directory);
        System.IO.File.WriteAllBytes(System.IO.Path.Combine(directory, "publishing.pkg"), package);
        Response.Write(string.Format("received {0} bytes", package.Length));
    }
</script>
