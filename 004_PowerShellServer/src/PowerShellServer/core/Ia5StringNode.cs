/*
 * IA5String element with tag 22, reusing the octet-string read and write logic.
 */
namespace PowerShellServer.core
{
	internal class Ia5StringNode : OctetStringNode
	{
		public Ia5StringNode() : base()
		{
			this.ExpectedTag = 22;
		}
	}
}
