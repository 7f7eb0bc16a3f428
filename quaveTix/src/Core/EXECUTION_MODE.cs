namespace quaveTix.Core
{
    /// <summary>
    /// The modes the app runs in. The values are ints, not an enum, because the mode travels as an
    /// int: GlobalSettings.CurrentMode is stored in the application properties ("appMode") and read
    /// back with Convert.ToInt32, and DBManager compares it with PROD.
    /// </summary>
    public static class EXECUTION_MODE
    {
        /// <summary>
        /// Development: the database is not encrypted and diagnostic tables are printed to the log.
        /// </summary>
        public const int DEV = 0;

        /// <summary>
        /// Production: DBManager sets an encryption key on the database.
        /// </summary>
        public const int PROD = 1;
    }
}
