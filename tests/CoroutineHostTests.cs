/*
 * Checks that the coroutine host exists after the test scene loads and survives another scene load
 * as the same object. It also checks that the host steps a coroutine the way the engine does: the
 * first step at once, a null yield in the next frame, WaitForSeconds by game time and a nested
 * enumerator inline, while a timer's Invoke fires once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Galradex.Tests
{
    public class CoroutineHostTests
    {
        class Timer : MonoBehaviour
        {
            public int Rings;
            void Ring() => Rings++;
        }

        [Fact]
        public void HostSpawnsAtLoadSurvivesSceneLoadsAndRunsCoroutinesAndInvokes()
        {
            TestScene.Load();
            var host = CoroutineHost.Instance;
            Assert.True(host);
            EngineHost.LoadScene(() => { });
            Assert.True(host);
            Assert.Same(host, CoroutineHost.Instance);

            var steps = new List<string>();
            IEnumerator Nested()
            {
                steps.Add("nested");
                yield return null;
                steps.Add("nested done");
            }
            IEnumerator Routine()
            {
                steps.Add("start");
                yield return null;
                steps.Add("frame");
                yield return new WaitForSeconds(1f);
                steps.Add("waited");
                yield return Nested();
                steps.Add("end");
            }
            var timer = new GameObject("Timer").AddComponent<Timer>();
            timer.Invoke("Ring", 0.5f);
            EngineHost.Post(() => host.StartCoroutine(Routine()));
            EngineHost.Frame();
            Assert.Equal(new[] { "start" }, steps);
            EngineHost.Frame();
            Assert.Equal(new[] { "start", "frame" }, steps);
            // 0.9 seconds is short of the 1-second wait, so the routine is still at two steps,
            // while the 0.5-second Invoke has come due and rung once.
            EngineHost.RunFor(0.9f);
            Assert.Equal(2, steps.Count);
            Assert.Equal(1, timer.Rings);
            TestScene.RunUntil(() => steps.Count > 2);
            Assert.Equal(new[] { "start", "frame", "waited", "nested" }, steps);
            // In one frame the nested routine resumes, finishes and is popped, and the outer
            // routine goes on within the same Step, so "nested done" and "end" arrive together.
            EngineHost.Frame();
            Assert.Equal(new[] { "start", "frame", "waited", "nested", "nested done", "end" }, steps);
            Assert.Equal(1, timer.Rings);
        }
    }
}
