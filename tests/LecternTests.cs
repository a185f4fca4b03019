using System;
using System.IO;
using System.Linq;
using ProperSave;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

// The stand-ins hold static state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BindingLectern {
    public class LecternTests {
        /// <summary>
        /// The finally block restores the console, so a failing assertion inside the action does
        /// not swallow later output.
        /// </summary>
        static string Printed(Action action) {
            TextWriter console = Console.Out;
            StringWriter printed = new StringWriter();
            Console.SetOut(printed);
            try { action(); } finally { Console.SetOut(console); }
            return printed.ToString();
        }
        static Lectern Visit(ulong seed) {
            Host.Boot(false);
            Host.StartRun(seed);
            Host.Bazaar(true);
            return Host.Spawned();
        }

        [Fact]
        public void BindsTwoHeldPagesIntoTheOfferedPage() {
            Lectern lectern = Visit(7);
            Mesh mesh = lectern.GetComponent<MeshFilter>().sharedMesh;
            // 36 triangle indices make 12 triangles.
            Assert.Equal(new[] { 8, 36 }, new[] { mesh.vertices.Length, mesh.triangles.Length });
            // The index after the offered one, wrapping 6 to 0, so other always differs from page.
            string page = Plugin.Names[lectern.Output], other = Plugin.Names[(lectern.Output + 1) % 7];
            // Shredded pages go first, so the other page stays.
            Interactor player = Host.Player(lectern, "PageShredded", "PageShredded", other);
            Assert.Contains("Bound two pages into " + page + ".", Printed(() => lectern.OnInteractionBegin(player)));
            // Both scrap are used, other is kept and one offered page is added.
            Assert.Equal(new[] { 0, 1, 1 }, new[] { "PageShredded", other, page }.Select(i => Host.Count(player, i)));
            // A spent input, or the spent output already held, gives the spent page.
            foreach (string spent in new[] { other + "Consumed", page + "Consumed" }) {
                for (int frame = 0; frame < 40; frame++) Time.Step();
                player = Host.Player(lectern, "PageShredded", spent);
                Assert.Contains("(spent until its normal recharge).", Printed(() => lectern.OnInteractionBegin(player)));
                Assert.Equal(new[] { 0, 1 }, new[] { page, page + "Consumed" }.Select(i => Host.Count(player, i)));
            }
        }

        [Fact]
        public void RefusesAPlayerWithFewerThanTwoInputs() {
            Lectern lectern = Visit(7);
            Interactor player = Host.Player(lectern, "PageShredded");
            Assert.Equal(Interactability.ConditionsNotMet, lectern.GetInteractability(player));
            Assert.Equal("", Printed(() => lectern.OnInteractionBegin(player)));
            Assert.Equal(1, Host.Count(player, "PageShredded"));
        }

        [Fact]
        public void SelectTakesScrapFirstThenWeightedPicksAndNeedsTwo() {
            int[] counts = new int[15];
            counts[14] = 1;
            counts[9] = 3;
            // Scrap at index 14 is taken before the three of page 9; the counts array is left as
            // it was, as the next line checks.
            Assert.Equal(new[] { 14, 9 }, TradeRules.Select(counts, 14, new System.Random(1)));
            Assert.Equal(1, counts[14]);
            counts[14] = 0;
            counts[2] = 1;
            // One held page in four is index 2.
            int[][] picks = Enumerable.Range(0, 2000).Select(seed => TradeRules.Select(counts, 14, new System.Random(seed))).ToArray();
            Assert.InRange(picks.Count(p => p[0] == 2), 400, 600);
            counts[9] = 0;
            // With no scrap and one held page there are fewer than two inputs, so the result is
            // null.
            Assert.Null(TradeRules.Select(counts, 14, new System.Random(3)));
        }

        [Fact]
        public void SevenVisitsInOneRunOfferEachPageOnce() {
            int[] offers = new int[7];
            // The six later Bazaar loads stay in this run, because Host keeps the run's object
            // across scene loads.
            offers[0] = Visit(11).Output;
            string log = Printed(() => {
                for (int visit = 1; visit < 7; visit++) {
                    Host.Bazaar(true);
                    offers[visit] = Host.Spawned().Output;
                }
            });
            Assert.Equal(Enumerable.Range(0, 7), offers.OrderBy(o => o));
            // The message is counted only in the six captured visits, so it appears once unless
            // page 0 was the first, uncaptured offer.
            Assert.Equal(offers[0] == 0 ? 0 : 1, log.Split("Special page offered").Length - 1);
            // Unbiased, one first offer in seven would be page 0; biased, over half are.
            Assert.InRange(Enumerable.Range(0, 40).Count(seed => Visit((ulong)seed).Output == 0), 15, 40);
        }

        [Fact]
        public void SaveKeepsWhetherThePageWasOffered() {
            Host.Boot(true);
            Host.StartRun(3);
            SaveFile before = SaveFile.Gather();
            for (int visit = 0; visit < 7 && !PageBias.HasAppeared; visit++) {
                Host.Bazaar(true);
                Host.Spawned();
            }
            SaveFile after = SaveFile.Gather();
            // Restarting the run while a save loads must restore whether page 0 was seen from that
            // save, not from the new seed.
            Loading.Load(after, () => Host.StartRun(4));
            Assert.True(PageBias.HasAppeared);
            Loading.Load(before, () => Host.StartRun(5));
            Assert.False(PageBias.HasAppeared);
        }

        [Fact]
        public void BiasFavoursPageZeroUntilSeenAndChooseDistinctNeverRepeats() {
            ReincarnationRules rules = new ReincarnationRules(5);
            int[] all = Enumerable.Range(0, 7).ToArray();
            // Unbiased, about 143 of 1000 picks would be 0; the 400 to 600 range expects about
            // half.
            Assert.InRange(Enumerable.Range(0, 1000).Count(i => rules.Choose(3, all) == 0), 400, 600);
            Assert.Equal(3, rules.Choose(3, new[] { 1, 3, 5 }));
            Assert.Equal(3, rules.Choose(3, new[] { 0, 1 }));
            int[] outputs = { 1, 1, 1, 1, 9 };
            rules.ChooseDistinct(outputs, new[] { 0, 1, 2 });
            Assert.Equal(new[] { 0, 1, 2 }, outputs.Take(3).OrderBy(o => o));
            Assert.Contains(outputs[3], new[] { 0, 1, 2 });
            Assert.Equal(9, outputs[4]);
            Assert.True(rules.Observe(0));
            Assert.All(Enumerable.Range(0, 50), i => Assert.Equal(3, rules.Choose(3, all)));
        }

        [Fact]
        public void PlacesTheLecternOnGroundClearOfTheGongAndObstacles() {
            Vector3 nearest = Visit(7).transform.position;
            Host.Bazaar(true);
            // The crate sits on the default layer, which the clearance check sees and the ground
            // ray does not, so the next spawn must move off that spot.
            Host.Box("Crate", LayerIndex.defaultLayer, nearest, new Vector3(1f, 2f, 1f));
            Vector3 position = Host.Spawned().transform.position;
            Assert.Equal(0f, position.y);
            Assert.InRange(position.sqrMagnitude, 1f, 36f);
            // .94 is the lectern's .44 plus the boxes' half-width .5, and .93 is .43 plus .5, so
            // the lectern overlaps neither the gong nor the crate.
            foreach (Vector3 box in new[] { Vector3.zero, nearest }) Assert.True(Math.Abs(position.x - box.x) >= .94f || Math.Abs(position.z - box.z) >= .93f);
            Host.Bazaar(false);
            string log = Printed(() => Assert.Null(Host.Spawned()));
            // The backreference requires unsupported to equal tried, since without ground no point
            // has support.
            Assert.Matches("No supported clear lectern position near gong after expanded search; tried=(\\d+) unsupported=\\1 blocked=0", log);
        }

        [Fact]
        public void ShowsTheOfferAndAClientLecternFollowsTheSyncedOffer() {
            Lectern lectern = Visit(7);
            // A lectern built outside the plug-in stands in for a client's copy, which has no
            // offer to show until deserialized.
            Lectern copy = new GameObject("Client").AddComponent<Lectern>();
            Time.Step();
            Time.Step();
            Assert.Null(copy.GetComponent<OfferVisual>().Shown);
            NetworkWriter writer = new NetworkWriter();
            lectern.OnSerialize(writer, true);
            copy.OnDeserialize(new NetworkReader(writer), true);
            // One more frame lets OfferVisual.Update see the changed Output and swap the model.
            Time.Step();
            GameObject shown = copy.GetComponent<OfferVisual>().Shown;
            Assert.Equal(Plugin.Names[lectern.Output] + "Model", shown.name);
            // The copy sits at the origin, so the model appears 2.1 above it.
            Assert.Equal("(0.00, 2.10, 0.00)", shown.transform.position.ToString());
        }
    }
}
