// The start: plays the host's part (data folder, scene list and scene builders, prefabs, input) and runs frames.
using System;

public static class Program
{
    public static void Main(string[] args)
    {
        Console.WriteLine("The start is not wired yet.");
    }
}
