/*
 * End-to-end tests that send a pipe-joined QS value over HTTP to the payment request page on port
 * 8090. They then check the page that comes back, new lines in the PG log and rows in the
 * PostgreSQL PGFundTransferRequest table. Each test uses a new GUID as order id, so lines and rows
 * left by other runs do not match. The site and the database must already be running.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using Npgsql;
using Xunit;

public class RequestPaytmTests
{
    /// <summary>
    /// CallerFilePath is filled in at compile time, so the log is found relative to this source
    /// file whatever the working directory.
    /// </summary>
    static string Log([CallerFilePath] string strFile = "") => File.ReadAllText(Path.GetDirectoryName(strFile) + "/../src/App_Data/PG.log");

    static string Get(params string[] strFields) =>
        new WebClient().DownloadString("http://127.0.0.1:8090/RequestPaytm.aspx?QS=" + Uri.EscapeDataString(string.Join("|", strFields)));

    /// <summary>
    /// Sends 13 fields; the tenth is a 16-character key, a length that AES accepts.
    /// </summary>
    static string Pay(string strOrderId, string strBankId, string strAmount, string strBankCode, string strUPIId) =>
        Get(strBankId, strAmount, "INR", "u", "MID001", "1", strOrderId, "b", "r", "abcdefgh12345678", strBankCode, strUPIId, "P1");

    /// <summary>
    /// Counts rows for the order whose Request column holds BankId, Mid, TransRefNo and ProductId
    /// in that order between pipes.
    /// </summary>
    static long Rows(string strOrderId)
    {
        using (var conn = new NpgsqlConnection("Host=127.0.0.1;Database=paymentgateway;Username=paymentgateway;Password=paymentgateway"))
        using (var cmd = new NpgsqlCommand("SELECT count(*) FROM PGFundTransferRequest WHERE TransRefNo = @o AND Request LIKE BankId || '|%|' || Mid || '|%|' || TransRefNo || '|%|' || ProductId", conn))
        {
            cmd.Parameters.AddWithValue("o", strOrderId);
            conn.Open();
            return (long)cmd.ExecuteScalar();
        }
    }

    [Fact]
    public void ShortRequestRedirectsToErrorAndLogsMaskedKey()
    {
        string strOrderId = Guid.NewGuid().ToString("N");
        // Only ten fields, without bank code, UPI id and product.
        Assert.Contains("could not be started", Get("NBPAYTM", "1", "INR", "u", "MID001", "1", strOrderId, "b", "r", "secret"));
        // The logged request must show the tenth field masked as four stars.
        Assert.Contains(strOrderId + "|b|r|**** ", Log());
    }

    [Theory]
    [InlineData("NBPAYTM", "SBI", "", "\"paymentMode\":\"NET_BANKING\",\"channelCode\":\"SBI\"}")]
    [InlineData("UPIPAYTM", "", "me@upi", "\"paymentMode\":\"UPI\",\"payerAccount\":\"me@upi\"}")]
    public void StartedPaymentPostsBankFormAndIsRecorded(string strBankId, string strBankCode, string strUPIId, string strPayment)
    {
        string strOrderId = Guid.NewGuid().ToString("N"), strPage = Pay(strOrderId, strBankId, "100.00", strBankCode, strUPIId);
        // The returned page must contain the bank address it posts to.
        Assert.Contains("\"http://127.0.0.1:8092/bank\"", strPage);
        Assert.Contains("{\"mid\":\"MID001\",\"orderId\":\"" + strOrderId + "\",\"txnToken\":\"", strPage);
        // The closing brace requires the payment fields to come last in the JSON.
        Assert.Contains(strPayment, strPage);
        Assert.Equal(1, Rows(strOrderId));
    }

    [Theory]
    [InlineData("NBPAYTM", "abc", "SBI", "Invalid txn amount")]
    [InlineData("UPIPAYTM", "5", "", "payerAccount is missing")]
    public void RefusedPaymentRedirectsToErrorAndIsNotRecorded(string strBankId, string strAmount, string strBankCode, string strError)
    {
        // The log length is taken first, so only lines written by this request are searched.
        string strOrderId = Guid.NewGuid().ToString("N"), strLogBefore = Log();
        Assert.Contains("could not be started", Pay(strOrderId, strBankId, strAmount, strBankCode, ""));
        Assert.Contains(strError, Log().Substring(strLogBefore.Length));
        // A refused payment must leave no row.
        Assert.Equal(0, Rows(strOrderId));
    }
}
