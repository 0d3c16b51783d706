namespace App.Text
{
	/// <summary>
	/// An object the cmdlets show: the names of its settings (Q) and whether it holds data (J).
	/// </summary>
	internal interface IDataProvider
	{
		string[] Q();
		bool J();
	}
}
