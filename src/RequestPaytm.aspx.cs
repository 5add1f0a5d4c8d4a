/*
 * Reads a pipe-delimited query string "QS", splits it into 13 positional fields and runs a
 * two-step call through PGCommonMethods.ProcessPaytmAPI. Step "1" returns a transaction token.
 * Step "2" takes that token, the bank code and, for UPIPAYTM, the UPI id, and returns a redirect
 * form. When both steps succeed, the form's action URL and JSON content are placed in the public
 * fields strBankUrl and strformData, the request is inserted into the PG database and
 * hidCallFormPost is set to "1". Any other outcome is logged and redirects to Error.aspx. Step 2
 * relies on dctParam still holding the entries added for step 1.
 */
using System;
using FT;
using FT.PGBL;
using FT.GenericBL;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Collections.Generic;
using Newtonsoft.Json;

public partial class PaymentGateway_RequestPaytm : System.Web.UI.Page
{
    #region Variable Declaration

    string strQuery = string.Empty;
    string strBankId = string.Empty;
    string strAmount = string.Empty;
    string strCurrency = string.Empty;
    string strUserId = string.Empty;
    string strMid = string.Empty;
    string strAccNo = string.Empty;
    string strTransRefNo = string.Empty;
    /// <summary>
    /// Holds field 7 of the query string until step 2 succeeds, then the action URL of the returned
    /// redirect form.
    /// </summary>
    public string strBankUrl = string.Empty;
    string strReturnUrl = string.Empty;
    string strSecretKey = string.Empty;
    string strBankCode = string.Empty;
    string strUPIId = string.Empty;
    string strProductId = string.Empty;
    string strInitiateTransResp = string.Empty;
    string strTxnToken = string.Empty;
    /// <summary>
    /// JSON text of the redirect form content from step 2; it stays empty unless both calls
    /// succeed.
    /// </summary>
    public string strformData = string.Empty;
    string[] strRequestArray;
    /// <summary>
    /// Set to true only after the request row is inserted; if it is still false when the flow ends,
    /// the user is sent to Error.aspx.
    /// </summary>
    bool bIsSuccess;
    
    /// <summary>
    /// Parameters sent to both ProcessPaytmAPI calls; Add throws on a duplicate key, so each key is
    /// added once, and step-2 keys are added only after step 1 succeeds.
    /// </summary>
    Dictionary<string, string> dctParam = new Dictionary<string, string>();
    Dictionary<string, object> requestBody=new Dictionary<string, object>();
    #endregion

    #region Public Event
    protected void Page_Load(object sender, EventArgs e)
    {
        // Reset on every load, so a postback skips the branch below and leaves hidCallFormPost at
        // "0".
        bIsSuccess = false;
        hidCallFormPost.Value = "0";
        try
        {
            if (!Page.IsPostBack)
            {
                // A missing QS leaves strQuery null, so the Split below throws and the catch
                // redirects to Error.aspx.
                strQuery = System.Web.HttpUtility.UrlDecode(Convert.ToString(Request.QueryString["QS"]));
                // The field at index 9 is replaced with asterisks before the query is logged.
                LogWriter.WriteLog("RequestPaytm.aspx", "Page_Load", "Request Query: " + MaskSecretKey(strQuery) + " ", "PG");

                // With fewer than 13 fields, one of the index reads below throws
                // IndexOutOfRangeException, which the catch handles.
                strRequestArray = strQuery.Split('|');
                #region Country Request Parameters

                /*
                 * index 0      bankid
                 * index 1      chargeamount
                 * index 2      currency
                 * index 3      userid
                 * index 4      mid/CompCd
                 * index 5      AccountNo/cardno
                 * index 6      transrefnum
                 * index 7      bankurl
                 * index 8      returnurl
                 * index 9      SECRETKEY
                 * index 10     Bankcode
                 * index 11     UPIId        
                 * index 12     productId
                 */

                strBankId = strRequestArray[0];
                strAmount = strRequestArray[1];
                strCurrency = strRequestArray[2];
                strUserId = strRequestArray[3];
                strMid = strRequestArray[4];
                strAccNo = strRequestArray[5];
                strTransRefNo = strRequestArray[6];
                strBankUrl = strRequestArray[7];
                strReturnUrl = strRequestArray[8];
                strSecretKey = strRequestArray[9];
                strBankCode = strRequestArray[10];
                strUPIId = strRequestArray[11];
                strProductId = strRequestArray[12];
                #endregion
                
                dctParam.Add("BankUrl", strBankUrl);
                dctParam.Add("SecretKey", strSecretKey);
                dctParam.Add("BankId", strBankId);
                dctParam.Add("Amount", strAmount);
                dctParam.Add("AccNo", strAccNo);
                dctParam.Add("Currency", strCurrency);
                dctParam.Add("UserId", strUserId);
                dctParam.Add("Mid", strMid);
                dctParam.Add("TransRefNo", strTransRefNo);
                dctParam.Add("ReturnUrl", strReturnUrl);
                // Step 1; its JSON reply must carry body.resultInfo.resultCode "0000" and
                // resultStatus "S" before step 2 runs.
                strInitiateTransResp = PGCommonMethods.ProcessPaytmAPI("1", dctParam);
                if (strInitiateTransResp != "" && strInitiateTransResp.Length > 0)
                {
                    // Member access is dynamic, so a reply lacking body or resultInfo throws at
                    // runtime and ends in the catch.
                    dynamic dynamicjsonObject = JsonConvert.DeserializeObject(strInitiateTransResp);
                    var resultCode = dynamicjsonObject.body.resultInfo.resultCode;
                    if(resultCode == "0000")
                    {
                        if (dynamicjsonObject.body.resultInfo.resultStatus == "S")
                        {
                            strTxnToken = Convert.ToString(dynamicjsonObject.body.txnToken);
                            // Added to the same dictionary, so step 2 also sends every value used
                            // in step 1.
                            dctParam.Add("BankCode", strBankCode);
                            dctParam.Add("TxnToken", strTxnToken);
                            // The UPI id is sent only for this bank id; other bank ids omit the
                            // key.
                            if (strBankId == "UPIPAYTM")
                            {
                                dctParam.Add("UPIId", strUPIId);
                            }
                            // Step 2; its reply reuses strInitiateTransResp and passes the same
                            // "0000" and "S" checks.
                            strInitiateTransResp = PGCommonMethods.ProcessPaytmAPI("2", dctParam);
                            if (strInitiateTransResp != "" && strInitiateTransResp.Length > 0)
                            {
                                dynamic dynamicProcessTransJsonObject = JsonConvert.DeserializeObject(strInitiateTransResp);
                                var dynamicProcessResultCode = dynamicProcessTransJsonObject.body.resultInfo.resultCode;
                                if (dynamicProcessResultCode == "0000")
                                {
                                    if (dynamicProcessTransJsonObject.body.resultInfo.resultStatus == "S")
                                    {
                                        // The form's actionUrl replaces the bank URL from the
                                        // query string, and its content is serialized back to JSON
                                        // text.
                                        strBankUrl = Convert.ToString(dynamicProcessTransJsonObject.body.bankForm.redirectForm.actionUrl);
                                        strformData = JsonConvert.SerializeObject(dynamicProcessTransJsonObject.body.bankForm.redirectForm.content);
                                        Database dbPG = DatabaseFactory.CreateDatabase(GenericConfigManager.PG_CONN_STRING, true);
                                        // The transfer request is inserted with the decoded query
                                        // string before success is marked; if the insert throws,
                                        // bIsSuccess stays false and the catch redirects.
                                        dbPG.ExecuteNonQuery("stp_PGInsertFundTransferRequest", strTransRefNo, strQuery, strMid, strBankId, strProductId);
                                        bIsSuccess = true;
                                        // This is the only path that sets the flag to "1".
                                        hidCallFormPost.Value = "1";
                                    }
                                    else
                                    {
                                        LogWriter.WriteLog("RequestPaytm.aspx", "Page_Load", "ProcessTransactionAPI Error response: " + JsonConvert.SerializeObject(dynamicProcessTransJsonObject.body), "PG");
                                    }
                                }
                                else
                                {
                                    LogWriter.WriteLog("RequestPaytm.aspx", "Page_Load", "ProcessTransactionAPI Error response: " + JsonConvert.SerializeObject(dynamicProcessTransJsonObject.body), "PG");
                                }
                            }
                            else
                            {
                                LogWriter.WriteLog("RequestPaytm.aspx", "Page_Load", "ProcessTransactionAPI null response ", "PG");
                            }
                        }
                        else
                        {
                            LogWriter.WriteLog("RequestPaytm.aspx", "Page_Load", "InitiateTransactionAPI Error response: " + JsonConvert.SerializeObject(dynamicjsonObject.body), "PG");
                        }
                    }
                    else
                    {
                        LogWriter.WriteLog("RequestPaytm.aspx", "Page_Load", "InitiateTransactionAPI Error response: " + JsonConvert.SerializeObject(dynamicjsonObject.body), "PG");
                    }
                }
                else
                {
                    LogWriter.WriteLog("RequestPaytm.aspx", "Page_Load", "InitiateTransactionAPI null response", "PG");
                }
                // Passing false to Redirect leaves the request running without a
                // ThreadAbortException, so execution continues after this call.
                if (!bIsSuccess)
                    Response.Redirect("Error.aspx", false);
            }
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("RequestPaytm.aspx", "Page_Load", ex.ToString(), "PG");
            Response.Redirect("Error.aspx", false);
        }
    }
    #endregion

    /// <summary>
    /// Replaces the tenth pipe-separated field with asterisks. For example, "a|b|c" has three parts
    /// and is returned unchanged, while a 13-field query has index 9 masked. Null or empty input is
    /// returned as given.
    /// </summary>
    private static string MaskSecretKey(string strValue)
    {
        if (string.IsNullOrEmpty(strValue))
            return strValue;
        string[] strParts = strValue.Split('|');
        if (strParts.Length > 9)
            strParts[9] = "****";
        return string.Join("|", strParts);
    }
}
