namespace FT.GenericBL
{
    public static class GenericConfigManager
    {
        // Name of the payment-gateway connection string in Web.config.
        public const string PG_CONN_STRING = "PGConnection";
    }
}
