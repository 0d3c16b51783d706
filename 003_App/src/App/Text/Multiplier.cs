namespace App.Text {
using System;

internal sealed class Multiplier : NumericBase {
	internal int Result = 1;
	internal Multiplier() { }

	internal Multiplier(int value) : base(value) {
	}

	internal void CombineWithMultiplier(Multiplier other) {
		if (this.Result != other.Result)
			this.Result *= this.E(other);
		else
			this.T(other);
	}

	internal void CombineWithBase(NumericBase other) {
		if (this.Result == 1)
			this.T(other);
		else
			this.Result *= this.E(other);
	}

	internal void CombineReversed(Multiplier other) {
		if (this.Result == other.Result)
			this.Result *= this.E(other);
		else
			this.T(other);
	}

	public override string ToString() {
		Descriptor descriptor = new Descriptor(this, Result);
		return NetworkHelpers.ToText(descriptor, 549, 584);
	}

	internal static int AbsoluteOf(int value, int token1, int token2) { return Math.Abs(value); }
	internal static void BindSocket(
		System.Net.Sockets.Socket socket,
		System.Net.EndPoint endPoint,
		int token1,
		int token2) { socket.Bind(endPoint); }

	internal static System.Text.StringBuilder AppendByte(
		System.Text.StringBuilder builder,
		byte value,
		int token1,
		int token2) { return builder.Append(value); }
}
}
