/*
 * Exercises the connection error panel and the blocking panel that the networking setup adds to a
 * canvas. The constructor loads the bootstrap and the panels, keeps the error panel's view model
 * returned from inside the load callback, resolves the block panel through its interface and runs
 * one frame. One test drives a request against an unreachable PlayFab title to show, retry and
 * dismiss the error panel. The other checks that the block panel counts blocks and fades only when
 * asked.
 */
using Galradex.Networking;
using Galradex.Networking.Core;
using Galradex.Networking.UI;
using Galradex.PlayFab.Requests;
using Galradex.Rx;
using PlayFab;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Galradex.Tests
{
    public class PanelsTests
    {
        readonly ConnectionErrorPanelViewModel m_panel;
        readonly BlockUIPanel m_block;

        public PanelsTests()
        {
            ConnectionErrorPanelViewModel panel = null;
            TestScene.Load(() =>
            {
                Scene.AddAppBootstrap();
                panel = Scene.AddNetworkingPanels(new GameObject("Canvas", typeof(Canvas)).transform);
            });
            m_panel = panel;
            m_block = (BlockUIPanel)DependencyManager.Instance.Resolve<IBlockUIProvider>();
            EngineHost.Frame();
        }

        [Fact]
        public void ErrorPanelShowsOnConnectionLossRetriesAndHidesOnRestore()
        {
            Assert.False(m_panel.gameObject.activeSelf);
            PlayFabTitle.Current = new PlayFabTitle { Unreachable = true, Session = new PlayFabTitle.Account() };
            bool answered = false;
            // Subscribing to the wrapped request blocks the UI at once, before any frame runs.
            new GetTimeRequest().Wrap().Subscribe(_ => answered = true);
            Assert.True(m_block.gameObject.activeSelf);

            // The error panel appears only after the failing request has been given frames, here
            // up to 300.
            Assert.True(TestScene.RunUntil(() => m_panel.gameObject.activeSelf, 300));
            var retry = GameObject.Find("RetryButton").GetComponent<Button>();
            Assert.True(m_panel.RetryButtonEnabled);
            Assert.True(retry.interactable);
            Assert.Equal(1f, m_panel.GetComponent<CanvasGroup>().alpha);

            // A click disables retry for the rest of that frame; the button is enabled again after
            // the next frame.
            EngineHost.Click(retry.gameObject);
            Assert.False(retry.interactable);
            EngineHost.Frame();
            Assert.True(retry.interactable);

            // Once the title is reachable, the retried request answers, the error panel closes,
            // and the block panel fades out within 30 frames.
            PlayFabTitle.Current.Unreachable = false;
            EngineHost.Click(retry.gameObject);
            EngineHost.Frame();
            Assert.True(answered);
            Assert.False(m_panel.gameObject.activeSelf);
            Assert.True(TestScene.RunUntil(() => !m_block.gameObject.activeSelf, 30));

            // Reporting a multi-session error shows the panel without waiting for a frame, and the
            // quit button asks the engine to quit.
            DependencyManager.Instance.Resolve<IMultiSessionController>().NotifyError();
            Assert.True(m_panel.gameObject.activeSelf);
            EngineHost.Click(GameObject.Find("QuitButton"));
            Assert.True(EngineHost.QuitRequested);
        }

        [Fact]
        public void BlockPanelStaysUntilTheLastUnblockAndFadesOnlyWhenAsked()
        {
            var group = m_block.GetComponent<CanvasGroup>();
            Assert.False(m_block.gameObject.activeSelf);
            // Block(true) fades in, so after one frame alpha lies between 0.01 and 0.99.
            // Block(false) then sets alpha to 1 immediately.
            m_block.Block(true);
            EngineHost.Frame();
            Assert.True(m_block.gameObject.activeSelf);
            Assert.InRange(group.alpha, 0.01f, 0.99f);
            m_block.Block(false);
            Assert.Equal(1f, group.alpha);

            // Two blocks are held, so the first Unblock leaves the panel fully shown. The last
            // Unblock, called with true, fades the panel out over several frames and then
            // deactivates it.
            m_block.Unblock(false);
            EngineHost.Frame();
            Assert.Equal(1f, group.alpha);
            m_block.Unblock(true);
            EngineHost.Frame();
            Assert.True(m_block.gameObject.activeSelf);
            Assert.InRange(group.alpha, 0.01f, 0.99f);
            Assert.True(TestScene.RunUntil(() => !m_block.gameObject.activeSelf, 30));

            // Without fading, a single block and unblock show and hide the panel at once, leaving
            // alpha at 0.
            m_block.Block(false);
            Assert.Equal(1f, group.alpha);
            m_block.Unblock(false);
            Assert.False(m_block.gameObject.activeSelf);
            Assert.Equal(0f, group.alpha);
        }
    }
}
