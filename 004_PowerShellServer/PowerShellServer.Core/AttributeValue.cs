namespace PowerShellServer.core
{
    /// <summary>One value of an attribute in a SET OF AttributeValue: any element, kept with its own tag</summary>
    internal class AttributeValue : Asn1Element
    {
        public AttributeValue()
        {
            SetCheckTag(false);
        }

        protected internal override void FinishContent()
        {
            CaptureTag();
        }
    }
}
