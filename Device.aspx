<%@ Page Language="C#" Inherits="PageBase" %>
<script runat="server">
    protected void btnBack_Click(object sender, EventArgs e)
    {
        BackToRefferer();
    }
</script>
<html>
<head><title>Utrustning</title></head>
<body>
<form id="form1" runat="server">
    <asp:DetailsView ID="viewDevice" runat="server" DataSourceID="sqlDevice" />
    <asp:SqlDataSource ID="sqlDevice" runat="server" ConnectionString="<%$ ConnectionStrings:DuoSTATIONConnectionString %>"
        SelectCommand="SELECT * FROM Inventory WHERE (InventoryID = @ID)">
        <SelectParameters>
            <asp:QueryStringParameter Name="ID" QueryStringField="ID" Type="Int32" />
        </SelectParameters>
    </asp:SqlDataSource>
    <asp:Button ID="btnBack" runat="server" Text="Tillbaka" OnClick="btnBack_Click" />
</form>
</body>
</html>
