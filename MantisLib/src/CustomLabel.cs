namespace MantisLib
{
    /// <summary>
    /// Names of the custom item fields.
    /// </summary>
    public sealed class CustomLabel
    {
        /// <summary>
        /// Lower-case names; ItemSortType.CUSTOM1 and CUSTOM2 are capitalised separately.
        /// </summary>
        public const string CUSTOM1 = "custom1";
        public const string CUSTOM2 = "custom2";

        CustomLabel () {}
    }
}
