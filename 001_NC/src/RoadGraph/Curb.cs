/*
 * A serializable value pairing an int snippet with a bool side; both fields must match for
 * equality, so it can key hashed collections.
 */
namespace RoadGraph
{
	[System.Serializable]
	public struct Curb
	{
		public int snippet;
		public bool side;

		public Curb(int snippet, bool side)
		{
			this.snippet = snippet;
			this.side = side;
		}

		public static bool operator ==(Curb a, Curb b)
		{
			return a.snippet == b.snippet && a.side == b.side;
		}

		public static bool operator !=(Curb a, Curb b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			if (!(obj is Curb))
				return false;

			return this == (Curb)obj;
		}

		public override int GetHashCode()
		{
			// Curb(5, true) hashes to 5 and Curb(5, false) to -5; at snippet 0 both sides give 0.
			return side ? snippet : -snippet;
		}

		public override string ToString()
		{
			return string.Format("Curb ({0}, {1})", snippet, side);
		}
	}
}
