<%@ Page Language="C#" CodeFile="Devices.aspx.cs" Inherits="frmDevices" %>
<html>
<head><title>Utrustningar</title></head>
<body>
<form id="form1" runat="server">
    <h1><asp:Label ID="lblTitle" runat="server" Text="Utrustningar" /></h1>
    <asp:Label ID="lblFilterDeviceOwners" runat="server" Text="Ägare" />
    <asp:DropDownList ID="cmbFilterDeviceOwners" runat="server" AutoPostBack="true" OnSelectedIndexChanged="cmbFilterDeviceOwners_SelectedIndexChanged" />
    <asp:Label ID="lblFilterDeviceTypes" runat="server" Text="Typ" />
    <asp:DropDownList ID="cmbFilterDeviceTypes" runat="server" AutoPostBack="true" OnSelectedIndexChanged="cmbFilterDeviceTypes_SelectedIndexChanged">
        <asp:ListItem Value="0" Text="alla typer" />
        <asp:ListItem Value="1" Text="utrustning" />
        <asp:ListItem Value="2" Text="miljö" />
        <asp:ListItem Value="3" Text="kontokort" />
        <asp:ListItem Value="4" Text="passerkort" />
        <asp:ListItem Value="5" Text="telefoni" />
        <asp:ListItem Value="9" Text="övrigt" />
    </asp:DropDownList>
    <asp:Label ID="lblSelectLayout" runat="server" Text="Layout" />
    <asp:DropDownList ID="cmbSelectLayout" runat="server" AutoPostBack="true" OnSelectedIndexChanged="cmbSelectLayout_SelectedIndexChanged">
        <asp:ListItem Value="0" Text="rubrik" />
        <asp:ListItem Value="1" Text="aktivering" />
    </asp:DropDownList>
    <asp:GridView ID="gridDevices" runat="server" DataSourceID="sqlDevices" AutoGenerateColumns="false" AllowPaging="true"
        OnRowCreated="gridDevices_RowCreated" OnRowDataBound="gridDevices_RowDataBound">
        <%-- Template fields, as Mono's ImageField and HyperLinkField fail when a new footer text binds the grid again. --%>
        <Columns>
            <asp:TemplateField HeaderText="Bild"><ItemTemplate><asp:Image runat="server" ImageUrl='<%# Eval("InventoryImage") %>' /></ItemTemplate></asp:TemplateField>
            <asp:BoundField DataField="InventorySerialNumber" HeaderText="Serienummer" />
            <asp:BoundField DataField="InventoryExternNo" HeaderText="Externt nr" />
            <asp:TemplateField HeaderText="ID"><ItemTemplate><a href='Device.aspx?ID=<%# Eval("InventoryID") %>&amp;ref=Devices.aspx'><%# Eval("InventoryID") %></a></ItemTemplate></asp:TemplateField>
            <asp:CheckBoxField DataField="InventoryActive" HeaderText="Aktiv" />
            <asp:CheckBoxField DataField="InventoryBlocked" HeaderText="Spärrad" />
            <asp:BoundField DataField="InventoryType" HeaderText="Typ" />
            <asp:BoundField DataField="InventoryUserName" HeaderText="Användare" />
            <asp:BoundField DataField="InventoryModification" HeaderText="Ändrad" />
            <asp:CheckBoxField DataField="InventoryDebitExist" HeaderText="Debitering" />
            <asp:CheckBoxField DataField="InventoryDebitActive" HeaderText="Debitering aktiv" />
        </Columns>
    </asp:GridView>
    <asp:SqlDataSource ID="sqlDevices" runat="server" ConnectionString="<%$ ConnectionStrings:DuoSTATIONConnectionString %>"
        SelectCommand="SELECT * FROM Inventory ORDER BY InventoryID" OnSelecting="sqlDevices_Selecting" />
    <asp:Button ID="btnBack" runat="server" Text="Tillbaka" OnClick="btnBack_Click" />
</form>
</body>
</html>
