/*
 * Converts a text input file into an MP3 by first speaking it to a temporary WAV file with the
 * SAPI speech synthesizer, then running an external encoder process configured through the task
 * properties. The single overridden process method reads every setting from the properties
 * collection, builds both intermediate files under a temp folder, waits for the encoder within the
 * configured timeout, and moves its result to the requested output path. The finally block kills
 * the encoder process if still running and deletes the intermediate WAV, whether the conversion
 * succeeded or not.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using DalleMex.Common.Configuration.Conversions;
using DalleMex.Common.Transformation;
using DalleMex.Conversion;
using log4net;
using SpeechLib;

namespace DalleMex.Conversion.Audio {
    /// <summary>
    /// Task type that plugs the text-to-MP3 conversion into the HNTask base, which supplies the
    /// configuration used for the process timeout.
    /// </summary>
    public class HNMp3Task : HNTask {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Constructors
            public HNMp3Task(CfgTask cfgTask): base(cfgTask) {
		}
		#endregion

        #region Overridden Methods
        protected override void process(
            HNRequest request,
            HNConversionQueueInfo queueInfo,
            NameValueCollection properties
        ) {
            // All inputs come from the properties collection; a missing key yields null, and a
            // null inputFile fails the existence check below.
            string inputFile = properties["inputFile"];
            string language = properties["language"];
            string lameExecutableFile = properties["lameExecutableFile"];
            string lameParameters = properties["lameParameters"];
            string tempFolder = properties["tempFolder"];
            string outputFile = properties["outputFile"];

            Process lameProcess = null;
            string intermediateWaveFile = null;

            try {
                // Input File
                if ( !File.Exists(inputFile) ) {
                    throw new Exception(string.Format("File '{0}' does not exist", inputFile));
                }

                // Temp Folder
                if ( string.IsNullOrEmpty(tempFolder) ) {
                    // With no temp folder given, intermediate files go to a "temp" subfolder of
                    // the request's folder.
                    tempFolder = Path.Combine(request.FolderPath, "temp");
                }
                if ( !Directory.Exists(tempFolder) ) {
                    Directory.CreateDirectory(tempFolder);
                }

                // Language
                string languageId;
                // Maps a two-letter language code to the id used in the voice query; any other
                // code, including null, falls back to "409".
                switch ( language ) {
                    case "de" : languageId = "407"; break;
                    case "es" : languageId = "40a"; break;
                    case "fr" : languageId = "40c"; break;
                    case "it" : languageId = "410"; break;
                    default   : languageId = "409"; break;
                }

                // Create WAV
                intermediateWaveFile = Path.Combine(tempFolder, Guid.NewGuid().ToString("n") + ".wav");
                SpFileStream spFileStream = null;
                try {
                    // Read input file
                    string strToRead = null;
                    // The share flags let other processes keep writing or deleting the input while
                    // it is read, and the reader detects the encoding from a byte order mark.
                    using ( StreamReader sr = new StreamReader(new FileStream(inputFile, FileMode.Open, FileAccess.Read, FileShare.Read|FileShare.Write|FileShare.Delete), true) ) {
                        strToRead = sr.ReadToEnd();
                    }

                    // Prepare intermediate output file
                    spFileStream = new SpFileStreamClass();
                    // The audio format must be set before Open, since it fixes the layout of the
                    // WAV being created.
                    spFileStream.Format.Type = SpeechAudioFormatType.SAFT16kHz16BitMono;
                    spFileStream.Open(intermediateWaveFile, SpeechStreamFileMode.SSFMCreateForWrite, false);

                    // Create speech synthesizer
                    SpVoiceClass spVoiceClass = new SpVoiceClass();

                    // Setting the voice
                    ISpeechObjectTokens spVoiceTokens = spVoiceClass.GetVoices("", string.Format("Language={0};Gender=Female", languageId)); ;
		            // If no female voice matches the language, the synthesizer keeps its default
		            // voice instead of failing.
		            if ( spVoiceTokens != null && spVoiceTokens.Count > 0 )
		            {
                        spVoiceClass.Voice = spVoiceTokens.Item(0);
		            }

                    // Switching the output to the wav file
                    spVoiceClass.AudioOutputStream = ( SpFileStreamClass )spFileStream;

                    // Speaking
                    spVoiceClass.Speak(strToRead, SpeechVoiceSpeakFlags.SVSFlagsAsync);
                    // Speak is asynchronous, so waiting with -1 blocks without limit until all
                    // audio is written, before the stream is closed.
                    spVoiceClass.WaitUntilDone(-1);

                    // Close file stream
                    spFileStream.Close();
                    // Clearing the reference keeps the finally block from closing the stream a
                    // second time after a normal close.
                    spFileStream = null;
                }
                catch ( Exception ex ) {
                    // Any synthesis error is rethrown carrying only the original message text.
                    throw new Exception(string.Format("Failed to create intermediate WAV file [{0}].", ex.Message));
                }
                finally {
                    if ( spFileStream != null ) {
                        spFileStream.Close();
                    }
                }

                // Replace variables in lame parameters
                string lameOutputFile = Path.Combine(tempFolder, Guid.NewGuid().ToString("n") + ".mp3");
                // Placeholders are replaced literally; for example "-b 64 {inputFile}
                // {outputFile}" becomes "-b 64 <temp>\<guid>.wav <temp>\<guid>.mp3".
                lameParameters = lameParameters.Replace("{inputFile}", intermediateWaveFile);
                lameParameters = lameParameters.Replace("{outputFile}", lameOutputFile);

                // Preparing the call
                ProcessStartInfo psi = new ProcessStartInfo(lameExecutableFile, lameParameters);
                psi.WorkingDirectory = tempFolder;
                psi.UseShellExecute = true;
                psi.CreateNoWindow = false;
                psi.Verb = "Open";

                // Setting the process start information
                lameProcess = new Process();
                lameProcess.StartInfo = psi;

                // Starting the process
                log.InfoFormat("Starting process [{0} {1}]...", lameExecutableFile, lameParameters);
                if ( lameProcess.Start() ) {
                    // Waiting for the process to exit or time-out before continuing
                    if ( !lameProcess.WaitForExit(configuration.Timeout) ) {
                        throw new Exception("Process timed out");
                    }

                    // Moving the output to the correct location once it's done
                    if ( File.Exists(lameOutputFile) ) {
                        string outputFolder = Path.GetDirectoryName(outputFile);
                        if ( !Directory.Exists(outputFolder) ) {
                            Directory.CreateDirectory(outputFolder);
                        }
                        // File.Move throws when the destination exists, so an earlier output is
                        // deleted first.
                        if ( File.Exists(outputFile) ) {
                            File.Delete(outputFile);
                        }
                        File.Move(lameOutputFile, outputFile);
                    }
                    else {
                        throw new Exception(string.Format("Process [{0} {1}] did not produce an output file.", lameExecutableFile, lameParameters));
                    }
                }
                else {
                    throw new Exception(string.Format("Couldn't start process [{0} {1}].", lameExecutableFile, lameParameters));
                }

                log.Info("Process finished.");
            }
            catch ( Exception ex ) {
                log.ErrorFormat("Failed to create MP3 from '{0}' [{1}]", inputFile, ex.Message);
                throw ex;
            }
            finally {
                try {
                    if ( lameProcess != null ) {
                        // Kill throws once the process has exited; the empty catch ignores that,
                        // so this only stops an encoder left running, for example after a timeout.
                        lameProcess.Kill();
                    }
                }
                catch {
                }
                try {
                    // The WAV is removed on success and failure alike; deletion errors are
                    // swallowed so they cannot hide the original exception.
                    if ( intermediateWaveFile != null && File.Exists(intermediateWaveFile) ) {
                        File.Delete(intermediateWaveFile);
                    }
                }
                catch {
                }
            }
        }
		#endregion
	}
}
