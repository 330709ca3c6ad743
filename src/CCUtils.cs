public static class ccUtils {

	// rounds up to the next power of two
	public static ulong ccNextPOT(ulong x) {
		// Exact powers of two stay as they are: 5 gives 8, and 8 gives 8.
		x = x - 1;
		x = x | (x >> 1);
		x = x | (x >> 2);
		x = x | (x >> 4);
		x = x | (x >> 8);
		x = x | (x >> 16);
		return x + 1;
	}
}
