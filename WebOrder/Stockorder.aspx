<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Stockorder.aspx.cs" Inherits="Stockorder" %>
<%@ Register Assembly="AjaxControlToolkit" Namespace="AjaxControlToolkit" TagPrefix="ajaxToolkit" %>
<!DOCTYPE html>
<html>
<head>
    <title>Stock Order</title>
    <style type="text/css">
        .colhidden { display: none; }
        .popup { position: fixed; top: 15%; left: 20%; width: 60%; background: #fff; border: 1px solid #444; padding: 10px; }
        .overstock { background: #fcc; }
    </style>
    <script type="text/javascript">
        var cartcookie = '<%= cookiesNameSetting.cookieName %>';
        var pending = [], afterqueue = null;

        function getcookie(name) {
            var parts = document.cookie.split('; ');
            for (var i = 0; i < parts.length; i++) {
                if (parts[i].indexOf(name + '=') == 0) {
                    return parts[i].substring(name.length + 1);
                }
            }
            return '';
        }

        function callservice(method, args, done) {
            var xhr = new XMLHttpRequest();
            xhr.open('POST', 'AutoCompleteService.asmx/' + method, true);
            xhr.setRequestHeader('Content-Type', 'application/json; charset=utf-8');
            xhr.onloadend = function () {
                done(xhr.status == 200 ? JSON.parse(xhr.responseText).d : null);
            };
            xhr.send(JSON.stringify(args));
        }

        function buttonvisible(count) {
            var ids = ['btncart', 'btnview', 'btnsave', 'btndelete'];
            for (var i = 0; i < ids.length; i++) {
                var button = $get(ids[i]);
                if (button) {
                    button.style.display = parseInt(count, 10) > 0 ? 'inline-block' : 'none';
                }
            }
        }

        function ShowPopup() {
            $get('errorpopup').style.display = 'block';
        }

        function hidepopup(button) {
            button.parentNode.style.display = 'none';
            return false;
        }

        // A quantity above the stock counts in hfsavecheck, which blocks the save when the setting is on.
        function checkstock() {
            var over = 0, rows = $get('gvstockorder') ? $get('gvstockorder').rows : [];
            for (var i = 1; i < rows.length; i++) {
                var box = rows[i].getElementsByTagName('input')[0];
                var isover = $get('hfWODonotAllowOrderQtyGreaterThanTotalStock').value == '1'
                    && parseInt(box.value, 10) > parseFloat(rows[i].cells[7].innerHTML);
                box.className = isover ? 'overstock' : '';
                over += isover ? 1 : 0;
            }
            $get('hfsavecheck').value = over;
        }

        // Called by the save handler when hfsavecheck blocks the order.
        function focus() {
            var boxes = document.getElementsByClassName('overstock');
            alert('Quantity is greater than the stock.');
            if (boxes.length > 0) {
                boxes[0].focus();
            }
        }

        function qtykey(e, box) {
            if (e.keyCode == 13) {
                box.blur();
                return false;
            }
            return true;
        }

        // The typed quantity goes into the cart cookie as {"C":code,"Q":qty} through CookiesSave,
        // which keeps the last entry of a code and drops it when the quantity is 0.
        // The row's cells: 0 code, 7 stock, 9 price, 10 tax; the row total is quantity x price plus tax.
        function savequantity(box) {
            var row = box.parentNode.parentNode;
            var qty = showtotal(box);
            checkstock();
            pending.push({ C: row.cells[0].innerHTML, Q: qty });
            if (pending.length == 1) {
                sendnext();
            }
        }

        function showtotal(box) {
            var row = box.parentNode.parentNode;
            var qty = parseInt(box.value, 10) > 0 ? parseInt(box.value, 10) : 0;
            var amount = qty * parseFloat(row.cells[9].innerHTML);
            box.value = qty > 0 ? qty : '';
            $get(box.id.replace('txtqty', 'txttotal')).innerHTML = (amount + amount * (parseFloat(row.cells[10].innerHTML) || 0) / 100).toFixed(2);
            return qty;
        }

        // The lines the page came with: with an empty cart cookie, the cart restored from the saved cart.
        function shownlines() {
            var lines = '', rows = $get('gvstockorder') ? $get('gvstockorder').rows : [];
            for (var i = 1; i < rows.length; i++) {
                var qty = parseInt(rows[i].getElementsByTagName('input')[0].defaultValue, 10);
                lines += qty > 0 ? JSON.stringify({ C: rows[i].cells[0].innerHTML, Q: qty }) : '';
            }
            return lines;
        }

        function sendnext() {
            var item = pending[0], cart = getcookie(cartcookie) || shownlines();
            if (item.Q == 0 && cart.indexOf('"C":"' + item.C + '"') < 0) {
                sent(null);
                return;
            }
            callservice('CookiesSave', { productcode: item.C, qty: String(item.Q), customername: $get('txtcustomername').value, cookiesvalues: cart + JSON.stringify(item) }, sent);
        }

        function sent(d) {
            if (d && d[0]) {
                document.cookie = cartcookie + '=' + d[0] + '; path=/; expires=' + new Date(new Date().getTime() + 60 * 86400000).toUTCString();
                $get('lbltotalitems').innerHTML = d[1];
                $get('lblquantity').innerHTML = d[2];
                buttonvisible(d[1]);
            }
            pending.shift();
            if (pending.length > 0) {
                sendnext();
            } else if (afterqueue) {
                var button = afterqueue;
                afterqueue = null;
                button.click();
            }
        }

        // A postback waits until the typed quantities are in the cookie.
        function cartready(button) {
            if (pending.length == 0) {
                return true;
            }
            afterqueue = button;
            return false;
        }

        function findcustomer(box) {
            if (box.value.length < 2) {
                return;
            }
            callservice('GetCustomerData', { username: box.value, custype: '', loginid: '', loginuseraccesscompany: '<%= WebCommon.companyids %>' }, function (d) {
                var list = $get('custlist');
                list.innerHTML = '';
                for (var i = 0; d && i < d.length; i++) {
                    var parts = d[i].split('|'), option = document.createElement('option');
                    option.value = parts[1];
                    option.label = parts[0] + ' ' + parts[4];
                    option.setAttribute('data-code', parts[0]);
                    list.appendChild(option);
                }
            });
        }

        function pickcustomer(box) {
            var options = $get('custlist').options;
            for (var i = 0; i < options.length; i++) {
                if (options[i].value == box.value) {
                    $get('hfcustid').value = options[i].getAttribute('data-code');
                    $get('btngetcustdetails').click();
                    return;
                }
            }
        }

        window.onload = function () {
            var cart = getcookie(cartcookie);
            if (cart.indexOf('"C"') >= 0) {
                buttonvisible(cart.split('"C"').length - 1);
            }
            var rows = $get('gvstockorder') ? $get('gvstockorder').rows : [];
            for (var i = 1; i < rows.length; i++) {
                showtotal(rows[i].getElementsByTagName('input')[0]);
            }
            checkstock();
        };
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <asp:HiddenField ID="hfcustid" runat="server" />
        <asp:HiddenField ID="hfcustomercode" runat="server" />
        <asp:HiddenField ID="hfshowdrugname" runat="server" />
        <asp:HiddenField ID="hfsavecheck" runat="server" />
        <asp:HiddenField ID="hfWODonotAllowOrderQtyGreaterThanTotalStock" runat="server" />

        <table>
            <tr>
                <td>Customer</td>
                <td colspan="3">
                    <asp:TextBox ID="txtcustomername" runat="server" list="custlist" onkeyup="findcustomer(this);" onchange="pickcustomer(this);" />
                    <datalist id="custlist"></datalist>
                    <asp:Button ID="btngetcustdetails" runat="server" Text="Get details" OnClick="getcustdetails_click" />
                </td>
            </tr>
            <tr>
                <td>Company</td><td><asp:Label ID="lblcompany" runat="server" /> (<asp:Label ID="lblCompanyID" runat="server" />)</td>
                <td>Salesman</td><td><asp:Label ID="lblSalesMan" runat="server" /></td>
            </tr>
            <tr>
                <td>Address</td><td><asp:Label ID="lblAddress" runat="server" />, <asp:Label ID="lblArea" runat="server" /></td>
                <td>Place / Pin</td><td><asp:Label ID="lblPlace" runat="server" /> <asp:Label ID="lblPincode" runat="server" /></td>
            </tr>
            <tr>
                <td>Mobile</td><td><asp:Label ID="lblMobile" runat="server" /></td>
                <td>Outstanding / Bills</td><td><asp:Label ID="lblOSAmt" runat="server" /> / <asp:Label ID="lblbillcount" runat="server" /></td>
            </tr>
            <tr>
                <td>Total qty</td><td><asp:Label ID="lblTotalQty" runat="server" /></td>
                <td colspan="2"><asp:Label ID="lblCustomerInfoMessage" runat="server" ForeColor="Red" Visible="false" /></td>
            </tr>
        </table>

        <p>
            Items: <asp:Label ID="lbltotalitems" runat="server" Text="0" />
            Quantity: <asp:Label ID="lblquantity" runat="server" Text="0" />
            Amount: <asp:Label ID="lblamount" runat="server" Text="0" />
            <asp:Button ID="btncart" runat="server" Text="Save cart" OnClick="cart_click" OnClientClick="return cartready(this);" style="display:none" />
            <asp:Button ID="btnview" runat="server" Text="View cart" OnClick="view_click" OnClientClick="return cartready(this);" style="display:none" />
            <asp:Button ID="btnsave" runat="server" Text="Place order" OnClick="btnsave_click" OnClientClick="return cartready(this);" style="display:none" />
            <asp:Button ID="btndelete" runat="server" Text="Clear cart" OnClick="clear_click" OnClientClick="return confirm('Clear the cart?');" style="display:none" />
        </p>

        <asp:GridView ID="gvstockorder" runat="server" AutoGenerateColumns="false">
            <Columns>
                <asp:BoundField DataField="Product_Code" HeaderText="Code" />
                <asp:BoundField DataField="Product_Name" HeaderText="Product" />
                <asp:BoundField DataField="prod_mfrshortname" HeaderText="Mfr" />
                <asp:BoundField DataField="cmp_shortname" HeaderText="Company" />
                <asp:BoundField DataField="prod_Pack" HeaderText="Pack" />
                <asp:BoundField DataField="prod_alternatecode" HeaderText="Alt. code" HeaderStyle-CssClass="colhidden" ItemStyle-CssClass="colhidden" />
                <asp:BoundField DataField="prod_min_expiry" HeaderText="Expiry" />
                <asp:BoundField DataField="Stock" HeaderText="Stock" DataFormatString="{0:0.##}" />
                <asp:BoundField DataField="MRP" HeaderText="MRP" DataFormatString="{0:0.00}" />
                <asp:BoundField DataField="Price" HeaderText="Price" DataFormatString="{0:0.00}" />
                <asp:BoundField DataField="tax" HeaderText="Tax %" DataFormatString="{0:0.##}" />
                <asp:BoundField DataField="Offer" HeaderText="Offer" />
                <asp:TemplateField HeaderText="Quantity / Total">
                    <ItemTemplate>
                        <asp:TextBox ID="txtqty" runat="server" Text='<%# Eval("Quantity") %>' Width="50px" onkeydown="return qtykey(event, this);" onchange="savequantity(this);" />
                        <asp:Label ID="txttotal" runat="server" Text='<%# Eval("Total", "{0:0.00}") %>' />
                        <asp:LinkButton ID="btndelete" runat="server" Text="Delete" CommandArgument='<%# Eval("Product_Code") %>' OnClick="btndelete_click" OnClientClick="return cartready(this);" />
                    </ItemTemplate>
                </asp:TemplateField>
            </Columns>
        </asp:GridView>

        <ajaxToolkit:ModalPopupExtender ID="mperrorpopup" runat="server" PopupControlID="pnlerrorpopup" />
        <asp:Panel ID="pnlerrorpopup" runat="server" CssClass="popup">
            <asp:Label ID="lblMessage" runat="server" ForeColor="Red" />
            <br />
            <asp:Button ID="btnNo" runat="server" Text="Close" OnClientClick="return hidepopup(this);" />
        </asp:Panel>

        <ajaxToolkit:ModalPopupExtender ID="mpsaveimageinfo" runat="server" PopupControlID="pnlsaveimageinfo" />
        <asp:Panel ID="pnlsaveimageinfo" runat="server" CssClass="popup">
            <asp:Label ID="lblsaveinfomessage" runat="server" />
            <br />
            <asp:Button ID="btnsavemessageclose" runat="server" Text="Close" OnClientClick="return hidepopup(this);" />
        </asp:Panel>

        <ajaxToolkit:ModalPopupExtender ID="mporderdisplay" runat="server" PopupControlID="pnlorderdisplay" />
        <asp:Panel ID="pnlorderdisplay" runat="server" CssClass="popup">
            <asp:GridView ID="gvvieworderitems" runat="server" />
            <asp:Button ID="btnmpclose" runat="server" Text="Close" OnClientClick="return hidepopup(this);" />
        </asp:Panel>

        <div id="errorpopup" class="popup" style="display:none">
            <asp:Label ID="lblError" runat="server" />
            <asp:Label ID="lblPassErr" runat="server" ForeColor="Red" />
            <br />
            <input type="button" value="Close" onclick="hidepopup(this);" />
        </div>
    </form>
</body>
</html>
