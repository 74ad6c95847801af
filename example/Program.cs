// The example plays Unity's part: it will build the scenes, run the frames and read typed input.
using System;

public static class Program
{
	public static int Main(string[] args)
	{
		Console.WriteLine("levels: " + string.Join(" ", typeof(GameState).Name));
		return 0;
	}
}
