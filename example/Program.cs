// The host's part and no more: the loader starts the plug-in, the game loads, a run starts as host with one
// local player, the Bazaar begins, Newt spawns, the player presses interact on him a few times, and the chat
// is printed.
using System;
using System.Text.RegularExpressions;
using BepInEx.Bootstrap;
using RoR2;

Chainloader.Load(typeof(R2API.Networking.NetworkingAPI).Assembly, typeof(NewtsBargain.Plugin).Assembly);
Game.Load();
Game.StartRun("CommandoBody");
Game.EnterStage("bazaar");
Game.Pass(3f);
var newt = Game.Newt.gameObject;
var player = Game.Player().GetComponent<Interactor>();
for (int i = 0; i < 3; i++)
{
    Console.WriteLine("[Player] " + (player.GetContextString(newt) ?? "(nothing to do)"));
    player.AttemptInteraction(newt);
    Game.Pass(2f);
}
Console.WriteLine("--- Chat ---");
foreach (string line in Chat.readOnlyLog) Console.WriteLine(Regex.Replace(line, "<[^>]*>", ""));
