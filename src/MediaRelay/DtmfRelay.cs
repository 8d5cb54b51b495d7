/*
 * Forwards keypad tones received on one call to the other call. Each call gets its own
 * ToneController at the same array index as the call, so the call at index 0 relays to index 1 and
 * back. A controller is attached once its call's flow exists, either right away or when the flow
 * configuration is requested. It is detached, together with its handlers, when the flow
 * terminates.
 */
using Microsoft.Rtc.Collaboration;
using Microsoft.Rtc.Collaboration.AudioVideo;
using NLog;
using System;

namespace TorroVo.MediaRelay
{
	class DtmfRelay
	{
		private readonly AudioVideoCall[] _calls;
		private readonly ToneController[] _toneControllers;

		public DtmfRelay(AudioVideoCall avCall1, AudioVideoCall avCall2)
		{
			_calls = new AudioVideoCall[] { avCall1, avCall2 };
			_toneControllers = new ToneController[] { new ToneController(), new ToneController() };

			// Register for incoming flow events
			if (avCall1.Flow != null)
				RegisterEvents(avCall1.Flow, true);
			else
				avCall1.AudioVideoFlowConfigurationRequested += AudioVideoFlowConfigurationRequested;

			if (avCall2.Flow != null)
				RegisterEvents(avCall2.Flow, true);
			else
				avCall2.AudioVideoFlowConfigurationRequested += AudioVideoFlowConfigurationRequested;
		}

		/// <summary>
		/// Flips between the two slots: (0+1)%2 = 1 and (1+1)%2 = 0.
		/// </summary>
		private static int GetOtherIndex(int myIndex)
		{
			return (myIndex + 1) % 2;
		}

		private void AudioVideoFlowConfigurationRequested(object sender, AudioVideoFlowConfigurationRequestedEventArgs e)
		{
			// The handler unsubscribes itself so that each call's flow is registered only once.
			e.Flow.Call.AudioVideoFlowConfigurationRequested -= AudioVideoFlowConfigurationRequested;
			RegisterEvents(e.Flow, true);
		}

		private void RegisterEvents(AudioVideoFlow flow, bool on)
		{
			// Join DTMF relaying
			int myIndex = Array.IndexOf(_calls, flow.Call);
			ToneController tc = _toneControllers[myIndex];
			if (on)
			{
				// Handlers are added before AttachFlow, so they stay registered even if attaching
				// fails, and they are removed when the flow terminates.
				flow.StateChanged += FlowStateChanged;
				tc.ToneReceived += ToneReceived;

				try
				{
					tc.AttachFlow(flow);
					log.Info("Attached ToneController");
				}
				catch (Exception ex)
				{
					log.Warn(ex, "toneController.AttachFlow() failed");
				}
			}
			else
			{
				flow.StateChanged -= FlowStateChanged;
				tc.ToneReceived -= ToneReceived;

				try
				{
					tc.DetachFlow();
					log.Info("Detached ToneController");
				}
				catch (Exception ex)
				{
					log.Warn(ex, "toneController.DetachFlow() failed");
				}
			}
		}

		private void FlowStateChanged(object sender, MediaFlowStateChangedEventArgs e)
		{
			if (e.State == MediaFlowState.Terminated)
			{
				AudioVideoFlow flow = (AudioVideoFlow)sender;
				RegisterEvents(flow, false);
			}
		}

		private void ToneReceived(object sender, ToneControllerEventArgs e)
		{
			ToneController currToneController = (ToneController)sender;
			int currIndex = Array.IndexOf(_toneControllers, currToneController);
			ToneController otherToneController = _toneControllers[GetOtherIndex(currIndex)];
			// A tone is sent only if the other controller has a flow; a tone that arrives before
			// the other call's flow is attached is dropped with a warning.
			if (otherToneController.AudioVideoFlow != null)
			{
				try
				{
					otherToneController.Send(e.Tone, e.Volume);
					log.Info(String.Format("Relayed DTMF tone '{0}'", e.Tone));
				}
				catch (Exception ex)
				{
					log.Warn(ex, String.Format("Failed to DTMF relay tone '{0}'", e.Tone));
				}
			}
			else
			{
				log.Warn(String.Format("Not relaying DTMF tone '{0}' because other ToneController is not attached", e.Tone));
			}
		}

		static readonly Logger log = LogManager.GetCurrentClassLogger();
	}
}
