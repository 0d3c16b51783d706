namespace App.Text
{
	/// <summary>A private key of a PFX: its local key id (Label), friendly name (Caption) and encrypted key (Handler).</summary>
	partial class InteropHelpers
	{
		internal string Label = ComponentBase.NullMarker;
		internal string Caption = ComponentBase.NullMarker;
		internal PayloadDecoder Handler = null;
	}
}
