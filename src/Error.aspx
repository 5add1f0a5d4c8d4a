<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head><title>Payment error</title></head>
<body><p>Your payment could not be started. Please try again later.</p></body>
</html>
