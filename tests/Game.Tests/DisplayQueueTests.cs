/*
 * Drives display queues frame by frame with Host.Frame. A head MoveQueue with a second one chained
 * must wait out its delay, take the next direction and report completion once. An effect key must
 * expand into queues that each report the EfxQueue they came from and end up disposed.
 */
using System.Collections.Generic;
using OBTANEX;
using OBTANEX.DGraphics;
using OBTANEX.DGraphics.Queue;
using OBTANEX.DGraphics.Queue.Effect;
using OBTANEX.Explore;
using OBTANEX.Lib;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class DisplayQueueTests
	{
		// A unit with a model, at the origin, in front of the camera.
		static DisplayObject _Unit()
		{
			// Each call resets Host and the camera, so both tests start from a fresh scene.
			Host.Reset();
			DCamera.Init();
			DCamera.SetZoom(5);
			DisplayObject unit = new DisplayObject();
			unit.graphic.GameObject = new GameObject("unit");
			unit.graphic.GameObject.AddComponent<Renderer>();
			unit.graphic.Color = Color.white;
			return unit;
		}

		[Fact]
		public void ChainedTurnsStartAfterTheDelayAndCompleteOnce()
		{
			DisplayObject unit = _Unit();
			// Turn-only moves, as GameScreen queues after an animation; the second joins the first.
			MoveQueue head = new MoveQueue(unit, Vector3.zero, AG04Lib.Dir.Right, 1, null, false);
			head.AddQueue(new MoveQueue(unit, Vector3.zero, AG04Lib.Dir.Up, 1, null, false));
			head.Delay = 0.2f;

			int completions = 0;
			int frames = 0;
			bool turned_early = false;
			bool took_next = false;
			while (!head.IsRemove && frames < 120)
			{
				Host.Frame();
				head.Update();
				frames++;
				if (head.IsComplete()) completions++;
				// A rotation whose w is 1 is the identity, so any turn in the first five frames
				// (about 0.17 s at 30 frames a second, still inside the 0.2 s delay) marks an
				// early start.
				if (frames <= 5 && unit.graphic.GameObject.transform.rotation.w != 1) turned_early = true;
				if (head.DirType == AG04Lib.Dir.Up) took_next = true;
			}

			Assert.False(turned_early);
			Assert.True(took_next);
			Assert.True(head.IsRemove);
			// Two segments of 0.5 s, each after the 0.2 s delay, at 30 frames a second.
			Assert.InRange(frames, 40, 45);
			// IsComplete is counted on every frame, so exactly one true reading means completion
			// shows for a single frame; the ten extra frames check that it stays false after
			// removal.
			Assert.Equal(1, completions);
			for (int i = 0; i < 10; i++)
			{
				Host.Frame();
				head.Update();
				Assert.False(head.IsComplete());
			}
		}

		[Fact]
		public void EffectKeyGivesQueuesThatReportTheirEfxQueue()
		{
			DisplayObject unit = _Unit();
			EffectController.Init();
			// Register is called until it gives false, so registration has finished before any
			// lookup.
			while (EffectController.Register())
			{
			}
			DisplayObjectController display = new DisplayObjectController();
			List<EfxQueue> reported = new List<EfxQueue>();
			display.QueueComplete += q => reported.Add(q.EfxQueue);

			EfxQueue hit = new EfxQueue(EfxQueue.Types.Effect);
			hit.key = "dmg_strike";
			hit.target = unit;
			List<EffectQueue> queues = EffectController.GetQueues(hit);
			Assert.Equal(2, queues.Count);
			foreach (EffectQueue q in queues)
			{
				display.AddQueue(q);
			}

			for (int i = 0; i < 60; i++)
			{
				Host.Frame();
				display.Update();
			}

			// The handler records each finished queue's EfxQueue, so both queues made from
			// dmg_strike report the same hit object.
			Assert.Equal(new EfxQueue[] { hit, hit }, reported);
			Assert.All(queues, q => Assert.True(q.IsDisposed));

			EfxQueue unknown = new EfxQueue(EfxQueue.Types.Effect);
			unknown.key = "no_such_effect";
			unknown.target = unit;
			// An unknown key gives an empty list rather than null.
			Assert.Empty(EffectController.GetQueues(unknown));
			EffectController.Dispose();
		}
	}
}
