// Stand-in for the SAPI 5 speech interop (SpeechLib): the members HNMp3Task calls, speaking
// through Debian's espeak-ng into a WAV file. Not Microsoft's library.
using System;
using System.Diagnostics;

namespace SpeechLib
{
	public enum SpeechAudioFormatType { SAFTDefault = -1, SAFT16kHz16BitMono = 18 }
	public enum SpeechStreamFileMode { SSFMOpenForRead = 0, SSFMCreateForWrite = 3 }
	public enum SpeechVoiceSpeakFlags { SVSFDefault = 0, SVSFlagsAsync = 1 }

	public class SpAudioFormat
	{
		public SpeechAudioFormatType Type = SpeechAudioFormatType.SAFTDefault;
	}

	public interface SpFileStream
	{
		SpAudioFormat Format { get; }
		void Open(string fileName, SpeechStreamFileMode fileMode, bool doEvents);
		void Close();
	}

	/// <summary>A WAV file that a voice speaks into.</summary>
	public class SpFileStreamClass : SpFileStream
	{
		private SpAudioFormat format = new SpAudioFormat();
		internal string FileName;

		public SpAudioFormat Format { get { return format; } }

		public void Open(string fileName, SpeechStreamFileMode fileMode, bool doEvents)
		{
			FileName = fileName;
		}

		public void Close()
		{
		}
	}

	/// <summary>A voice: the espeak-ng voice name, female variant when asked for.</summary>
	public class SpObjectToken
	{
		internal string VoiceName;
	}

	public interface ISpeechObjectTokens
	{
		int Count { get; }
		SpObjectToken Item(int index);
	}

	class SpObjectTokens : ISpeechObjectTokens
	{
		internal SpObjectToken[] Tokens;
		public int Count { get { return Tokens.Length; } }
		public SpObjectToken Item(int index) { return Tokens[index]; }
	}

	public class SpVoiceClass
	{
		public SpObjectToken Voice = new SpObjectToken { VoiceName = "en" };
		public SpFileStreamClass AudioOutputStream;
		private Process speaking;

		/// <summary>Reads "Language=&lt;hex LCID&gt;;Gender=Female" and returns the matching espeak-ng voice.</summary>
		public ISpeechObjectTokens GetVoices(string requiredAttributes, string optionalAttributes)
		{
			string voice = "en", variant = "";
			foreach (string attribute in (requiredAttributes + ";" + optionalAttributes).Split(';'))
			{
				string[] pair = attribute.Split('=');
				if (pair.Length != 2) continue;
				if (pair[0] == "Gender" && pair[1] == "Female") variant = "+f3";
				if (pair[0] == "Language")
				{
					switch (pair[1].ToLower())
					{
						case "407": voice = "de"; break;
						case "40a": voice = "es"; break;
						case "40c": voice = "fr"; break;
						case "410": voice = "it"; break;
					}
				}
			}
			return new SpObjectTokens { Tokens = new SpObjectToken[] { new SpObjectToken { VoiceName = voice + variant } } };
		}

		public int Speak(string text, SpeechVoiceSpeakFlags flags)
		{
			ProcessStartInfo psi = new ProcessStartInfo("espeak-ng", string.Format("-v {0} -w \"{1}\" --stdin", Voice.VoiceName, AudioOutputStream.FileName));
			psi.UseShellExecute = false;
			psi.RedirectStandardInput = true;
			speaking = Process.Start(psi);
			speaking.StandardInput.Write(text);
			speaking.StandardInput.Close();
			if ((flags & SpeechVoiceSpeakFlags.SVSFlagsAsync) == 0) WaitUntilDone(-1);
			return 1;
		}

		public bool WaitUntilDone(int msTimeout)
		{
			bool done = speaking.WaitForExit(msTimeout);
			if (done && speaking.ExitCode != 0) throw new Exception("espeak-ng failed with exit code " + speaking.ExitCode);
			return done;
		}
	}
}
