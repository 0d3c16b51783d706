/*
 * Builds a Huffman tree in which leaves carry symbols and internal nodes carry summed weights.
 * StoreCodeLengths walks the tree and records each leaf's depth as its code length. ParseUInt16 is
 * a separate helper that converts a string only for one key pair.
 */
namespace App.Text
{
	internal sealed class HuffmanNode
	{
		public int Weight;

		public int Symbol;

		public HuffmanNode Left;

		public HuffmanNode Right;

		public HuffmanNode(int weight, int symbol)
		{
			Weight = weight;
			Symbol = symbol;
			Left = null;
			Right = null;
		}

		public HuffmanNode(HuffmanNode left, HuffmanNode right)
		{
			Left = left;
			Right = right;
			Weight = left.Weight + right.Weight;
			Symbol = -1;
		}

		public void StoreCodeLengths(byte[] lengths, int depth)
		{
			// A node without Left is a leaf; when called with depth 0 on a root with two leaves,
			// each leaf gets length 1.
			if (Left == null)
			{
				lengths[Symbol] = (byte)depth;
			}
			else
			{
				Left.StoreCodeLengths(lengths, depth + 1);
				Right.StoreCodeLengths(lengths, depth + 1);
			}
		}

		internal static ushort ParseUInt16(string value, int key1, int key2)
		{
			// Returns XmlConvert's value only when key2 ^ key1 is 49, and returns 0 otherwise.
			switch (key2 ^ key1)
			{
			case 49:
				return System.Xml.XmlConvert.ToUInt16(value);
			default:
				return 0;
			}
		}
	}
}
