namespace PowerShellServer.core
{
    /// <summary>
    /// Fixed product strings. BuildNumber should agree with the build in ProductTitleWithBuild, and
    /// AboutDialog sends it in the page query.
    /// </summary>
    public class ProductInfo
    {
        public const string ProductName = "PowerShell Server";
        public const string ProductNameV5 = "PowerShell Server V5 ";
        public const string ProductTitleWithBuild = "PowerShell Server V5  [Build 4339]";
        public const string VersionNumber = "5.0";
        public const string BuildNumber = "4339";
        public const string EmptyValue = "";
        public const string CompanyName = "Contoso Ltd.";
        public const string WebsiteUrl = "www.product.example";
        public const string CopyrightNotice = "Copyright (c) 2011 Contoso Ltd. - All rights reserved.";
        public const string TrademarkNotice = "PowerShell Server (TM) is a Trademark of Contoso Ltd.";
    }
}
