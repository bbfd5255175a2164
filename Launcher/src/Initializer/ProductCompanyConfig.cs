namespace Valvoto.Launcher.Initializer
{
    public static class ProductCompanyConfig
    {
        /// <summary>
        /// The company's registry folder under HKEY_CURRENT_USER; each product keeps its values in a
        /// subkey named after it.
        /// </summary>
        public const string PathRegistrySubKey = @"Software\Valvoto\";
    }
}
