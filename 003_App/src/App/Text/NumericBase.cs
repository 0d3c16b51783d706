namespace App.Text
{
	/// <summary>
	/// Base of Multiplier: an int that another value's can be read from (E) or taken over (T).
	/// </summary>
	internal class NumericBase
	{
		internal int Value;

		internal NumericBase()
		{
		}

		internal NumericBase(int value)
		{
			Value = value;
		}

		internal int E(NumericBase other)
		{
			return other.Value;
		}

		internal void T(NumericBase other)
		{
			Value = other.Value;
		}
	}
}
