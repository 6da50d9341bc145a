// The player: does the engine's part for a run. It starts the game's [RuntimeInitializeOnLoadMethod]
// methods, then runs the frame loop with the input script read from standard input.
using System;
using UnityEngine;

class Oynatici
{
    static void Main()
    {
        Host.Reset();
        Host.Boot(typeof(Game).Assembly);
        Host.RunScript(Console.In, Console.Out);
    }
}
