using System.Collections;

namespace App.Text
{
	/// <summary>
	/// The elements of a CompositeElement: their count (XX) and each by index (JK).
	/// </summary>
	internal class ElementList : ArrayList
	{
		internal int XX()
		{
			return Count;
		}

		internal object JK(int index)
		{
			return this[index];
		}

		/// <summary>Callers take the elements as an ObjectList.</summary>
		public static implicit operator ObjectList(ElementList list)
		{
			return new ObjectList(list);
		}
	}
}
