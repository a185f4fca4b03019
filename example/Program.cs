// A run of the given seed visits the Bazaar, where a player holding the given items uses the lectern.
using System;
using System.Linq;
using BindingLectern;
using RoR2;
using UnityEngine;

if (args.Length == 0 || !ulong.TryParse(args[0], out ulong seed)) {
    Console.WriteLine("Usage: dotnet run --project example -- SEED ITEM...");
    return 1;
}
Host.Boot(false);
Host.StartRun(seed);
Host.Bazaar(true);
Lectern lectern = Host.Spawned();
if (!lectern) return 1;
// The lectern starts its offer visual, which shows the offer a frame later.
Time.Step();
Time.Step();
Mesh mesh = lectern.GetComponent<MeshFilter>().sharedMesh;
GameObject shown = lectern.GetComponent<OfferVisual>().Shown;
Console.WriteLine("Lectern mesh: " + mesh.vertices.Length + " vertices, " + mesh.triangles.Length / 3 + " triangles; offer shown: " + (shown ? shown.name + " at " + shown.transform.position : "nothing"));
Interactor player = Host.Player(lectern, args.Skip(1).ToArray());
Console.WriteLine("Prompt: " + lectern.GetContextString(player) + "; " + lectern.GetInteractability(player));
lectern.OnInteractionBegin(player);
Console.WriteLine("Player holds: " + string.Join(", ", Host.Items.Where(i => Host.Count(player, i) > 0).Select(i => Host.Count(player, i) + " " + i)));
return 0;
