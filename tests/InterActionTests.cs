/*
 * Checks how the scheduler resolved from the app bootstrap runs chains of steps, one frame at a
 * time. Each step is a callback that appends its name to m_ran and reports success. FrameRuns
 * clears that list, advances a single frame and compares the names run in it, in order, so each
 * assertion covers exactly one frame.
 */
using System;
using System.Collections.Generic;
using Galradex.Actions;
using UnityEngine;
using Xunit;

namespace Galradex.Tests
{
    public class InterActionTests
    {
        readonly List<string> m_ran = new List<string>();
        readonly InterActionScheduler m_scheduler;

        public InterActionTests()
        {
            TestScene.Load(() => Scene.AddAppBootstrap());
            m_scheduler = DependencyManager.Instance.Resolve<InterActionScheduler>();
        }

        Func<bool> Step(string name) => () => { m_ran.Add(name); return true; };

        void FrameRuns(params string[] expected)
        {
            m_ran.Clear();
            EngineHost.Frame();
            Assert.Equal(expected, m_ran);
        }

        [Fact]
        public void TheRunnerRunsAChainOneStepAFrame()
        {
            // Schedule appends to the latest chain by default, so a, b and c form one chain and
            // run in three frames, one step each.
            m_scheduler.Schedule(Step("a"));
            m_scheduler.Schedule(Step("b"));
            m_scheduler.Schedule(Step("c"));
            FrameRuns("a");
            FrameRuns("b");
            FrameRuns("c");
            FrameRuns();
        }

        [Fact]
        public void AStepWaitsForCanExecuteRunsOnceAndFinishesOnCanComplete()
        {
            bool canExecute = false, canComplete = false;
            // Step a waits while canExecute is false, runs once it turns true, and holds the chain
            // until canComplete turns true. Step b runs only in the frame after the one that sees
            // completion.
            m_scheduler.Schedule(Step("a"), () => canExecute, () => canComplete);
            m_scheduler.Schedule(Step("b"));
            FrameRuns();
            canExecute = true;
            FrameRuns("a");
            FrameRuns();
            canComplete = true;
            FrameRuns();
            FrameRuns("b");
        }

        [Fact]
        public void SeparateChainsRunSideBySideAndFinishedChainsMakeWayForNewOnes()
        {
            bool aDone = false;
            m_scheduler.Schedule(Step("a"), null, () => aDone);
            // Passing appendToLatestAction false starts a second chain that runs beside the first
            // in the same frame. Step c joins that newest chain, not the chain of a.
            m_scheduler.Schedule(Step("b"), appendToLatestAction: false);
            m_scheduler.Schedule(Step("c"));
            FrameRuns("a", "b");
            FrameRuns("c");
            aDone = true;
            FrameRuns();

            // Reads the private chain list by reflection to check that chains with nothing left
            // are removed once the completion of a is seen.
            Assert.Empty((System.Collections.IList)typeof(InterActionScheduler).GetField("m_actionsToRun", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(m_scheduler));
            m_scheduler.Schedule(Step("d"));
            FrameRuns("d");
        }
    }
}
