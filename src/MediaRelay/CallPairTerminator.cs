/*
 * Links two audio/video calls so that when either starts terminating, or is already terminated,
 * the other is terminated too. Each handler unsubscribes itself on the first termination state, so
 * it acts once per call. The other call is asked to terminate only if it isn't already ending,
 * which stops the two calls from terminating each other in a loop.
 */
using System;
using Microsoft.Rtc.Collaboration;
using Microsoft.Rtc.Collaboration.AudioVideo;
using NLog;

namespace TorroVo.MediaRelay
{
	class CallPairTerminator
	{
		private readonly AudioVideoCall _call1;
		private readonly AudioVideoCall _call2;

		public CallPairTerminator(AudioVideoCall call1, AudioVideoCall call2)
		{
			_call1 = call1 ?? throw new ArgumentNullException("call1");
			_call2 = call2 ?? throw new ArgumentNullException("call2");

			Init(call1);
			Init(call2);
		}

		private void Init(AudioVideoCall call)
		{
			call.StateChanged += CallStateChanged;

			if (call.State == CallState.Terminated)
			{
				TerminateOtherCall(call);
				call.StateChanged -= CallStateChanged;
			}
		}

		private void CallStateChanged(object sender, CallStateChangedEventArgs e)
		{
			if (e.State == CallState.Terminating || e.State == CallState.Terminated)
			{
				AudioVideoCall terminatedCall = (AudioVideoCall)sender;
				terminatedCall.StateChanged -= CallStateChanged;
				TerminateOtherCall(terminatedCall);
			}
		}

		private void TerminateOtherCall(AudioVideoCall call)
		{
			AudioVideoCall otherCall = (call == _call1) ? _call2 : _call1;
			CallState state = otherCall.State;
			if (state != CallState.Terminating && state != CallState.Terminated)
			{
				log.Info("Terminating other call pair");
				// BeginTerminate is asynchronous; the callback calls EndTerminate to complete the
				// operation.
				otherCall.BeginTerminate(ar => otherCall.EndTerminate(ar), null);
			}
		}

		static readonly Logger log = LogManager.GetCurrentClassLogger();
	}
}
