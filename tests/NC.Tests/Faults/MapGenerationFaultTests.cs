using System.Collections.Generic;
using NC.Car;
using NC.Map;
using RoadGraph;
using UnityEngine;
using Xunit;

namespace NC.Tests.Faults
{
    /// <summary>Block 0 queued, a destroyed house skipped, regeneration only when the car moves, every roof edge checked.</summary>
    [Collection("engine")]
    public class MapGenerationFaultTests : FaultTestBase
    {
        [Fact]
        public void BlockMeshes_BlockZeroIsQueuedAndPicked()
        {
            RoadGraphGenerator graph = new GameObject("graph").AddComponent<RoadGraphGenerator>();
            graph.blocks.Add(new Block { min = new Vector2(0f, 0f), max = new Vector2(10f, 10f) });
            graph.blocks.Add(new Block { min = new Vector2(5000f, 5000f), max = new Vector2(5010f, 5010f) });
            Transform center = new GameObject("center").transform;
            center.position = new Vector3(5f, 0f, 5f);
            BlockMeshGenerator blocks = Make<BlockMeshGenerator>(g => { Set(g, "roadGraphGenerator", graph); Set(g, "gen_center", center); });

            // Start queues the blocks; the first Update picks the one under the viewpoint to build.
            EngineLoop.RunFrame();

            Assert.Equal(0, (int)Get(blocks, "currentBlock"));
        }

        static SuperLoop Loop(params Vector2[] verts)
        {
            SuperLoop loop = new SuperLoop();
            loop.verts.AddRange(verts);
            for (int i = 1; i + 1 < verts.Length; i++) { loop.tris.Add(0); loop.tris.Add((ushort)(i + 1)); loop.tris.Add((ushort)i); }
            loop.CalculateBounds();
            return loop;
        }

        static SuperLoop Square(float x, float y)
        {
            return Loop(new Vector2(x, y), new Vector2(x, y + 10f), new Vector2(x + 10f, y + 10f), new Vector2(x + 10f, y));
        }

        static HouseGenerator Houses(SuperLoopData data = null, Transform center = null)
        {
            return Make<HouseGenerator>(g =>
            {
                Set(g, "housesToGenerate", new List<House>());
                Set(g, "wallPixels", new List<Vector2> { new Vector2(0f, 192f) });
                Set(g, "roofPixels", new List<Vector2> { new Vector2(0f, 128f) });
                Set(g, "texture", new Texture2D(1024, 1024));
                Set(g, "house_mat", new Material((Shader)null));
                Set(g, "_superloop_data", data);
                Set(g, "gen_center", center);
            });
        }

        static House HouseOn(SuperLoop loop)
        {
            House house = new GameObject("House").AddComponent<House>();
            house.SetLoop(loop);
            return house;
        }

        [Fact]
        public void Houses_ADestroyedQueuedHouseIsSkippedAndTheNextOneBuilt()
        {
            HouseGenerator generator = Houses();
            House gone = HouseOn(Square(0f, 0f));
            House next = HouseOn(Square(20f, 0f));
            generator.QueueHouse(gone);
            generator.QueueHouse(next);
            Mesh gone_mesh = gone.GetMesh();
            Object.DestroyImmediate(gone.gameObject);

            EngineLoop.RunFrames(30);

            // The routine stops at the destroyed house instead of building its mesh.
            Assert.Empty(gone_mesh.vertices);
            Assert.Empty((List<House>)Get(generator, "housesToGenerate"));
            Assert.NotEmpty(next.GetMesh().vertices);
        }

        [Fact]
        public void Houses_RoofRejectedWhenAnEdgeOtherThanEveryThirdFails()
        {
            // A thin outline whose short third edge (index 2) is narrower than the roof inset: the
            // inset of that edge runs backwards, which only the check of edge 2 sees.
            SuperLoop loop = new SuperLoop();
            loop.verts.AddRange(new[] { new Vector2(-6f, -6f), new Vector2(-2f, -5f), new Vector2(0f, -6f), new Vector2(2f, -8f) });
            loop.tris.AddRange(new ushort[] { 0, 1, 2, 0, 2, 3 });
            loop.CalculateBounds();
            HouseGenerator generator = Houses();
            House house = HouseOn(loop);
            generator.QueueHouse(house);

            EngineLoop.RunFrames(30);

            // Walls (4 vertices per edge) and a flat cap (one per outline point), no sloped roof band.
            Assert.Empty((List<House>)Get(generator, "housesToGenerate"));
            Assert.Equal(4 * 4 + 4, house.GetMesh().vertices.Length);
        }

        [Fact]
        public void Houses_RegeneratedOnlyWhenTheCarMoves()
        {
            SuperLoop west = Square(-805f, -805f), east = Square(795f, 795f);
            SuperLoopData data = ScriptableObject.CreateInstance<SuperLoopData>();
            data.SetContent(new List<SuperLoop> { west, east }, new List<SuperLoop>(), new Vector2(1000f, 1000f), Vector2.zero);
            MapSettingsScript settings = ScriptableObject.CreateInstance<MapSettingsScript>();
            settings.top_wrect = new ELLEDEX.Utils.BottomLeftRect(Vector2.zero, Vector2.one);
            settings.top_grect = new ELLEDEX.Utils.BottomLeftRect(Vector2.zero, Vector2.one);
            Make<MapSettings>(m => Set(m, "_settings", settings));
            CarManager car = Make<CarManager>();
            car.enabled = false;
            car.WarpToNode(new TempNode(new Vector2(-800f, -800f), Vector2.zero, -1));
            Transform center = new GameObject("center").transform;
            center.position = new Vector3(-800f, 0f, -800f);
            HouseGenerator generator = Houses(data, center);

            EngineLoop.RunFrames(30);
            House[] built = generator.GetComponentsInChildren<House>();
            Assert.Single(built);
            Assert.Same(west, built[0].loop);

            // The generation centre moves (the scene is re-centred) while the car stands still:
            // nothing is generated again.
            center.position = new Vector3(800f, 0f, 800f);
            EngineLoop.RunFrames(30);
            Assert.Equal(built, generator.GetComponentsInChildren<House>());

            // Once the car moves, the houses around the centre are regenerated.
            car.WarpToNode(new TempNode(new Vector2(800f, 800f), Vector2.zero, -1));
            EngineLoop.RunFrames(30);
            House[] now = generator.GetComponentsInChildren<House>();
            Assert.Single(now);
            Assert.Same(east, now[0].loop);
        }
    }
}
