<%@ Page Language="C#" Inherits="PaymentGateway_RequestPaytm" %>
<!DOCTYPE html>
<html>
<body>
    <form id="frmRequest" runat="server"><asp:HiddenField ID="hidCallFormPost" runat="server" /></form>
    <script>
        if (document.getElementById("<%= hidCallFormPost.ClientID %>").value == "1") {
            var frmBank = document.createElement("form"), objData = <%= strformData %>;
            frmBank.method = "post";
            frmBank.action = "<%= strBankUrl %>";
            for (var strKey in objData)
                frmBank.appendChild(Object.assign(document.createElement("input"), { type: "hidden", name: strKey, value: objData[strKey] }));
            document.body.appendChild(frmBank).submit();
        }
    </script>
</body>
</html>
