// Stand-in for the voice service SDK (a microphone device and a speech-to-text service): a plain stand-in that lets the game's code run.
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace TencentMobileGaming
{
    public static class QAVError
    {
        public const int OK = 0;
    }

    /// <summary>
    /// The voice context: Init starts it, GetPttCtrl gives the push-to-talk recorder.
    /// </summary>
    public class ITMGContext
    {
        private static readonly ITMGContext s_Instance = new ITMGContext();
        private readonly ITMGPTT m_Ptt = new ITMGPTT();

        public static ITMGContext GetInstance()
        {
            return s_Instance;
        }

        public int Init(string appId, string openId)
        {
            return QAVError.OK;
        }

        public ITMGPTT GetPttCtrl()
        {
            return m_Ptt;
        }
    }

    public delegate void QAVStreamingRecognitionCallback(int code, string fileid, string filePath, string result);

    /// <summary>
    /// Push-to-talk with streaming recognition. This player has no microphone, so a recording is
    /// silence and its recognised text is empty; results arrive on the next QAVSDK_Poll, as the
    /// SDK delivers them.
    /// </summary>
    public class ITMGPTT
    {
        /// <summary>Returned when a recording is started while one runs, or stopped when none does.</summary>
        public const int ErrorRecording = 4097;

        public event QAVStreamingRecognitionCallback OnStreamingSpeechComplete;
        public event QAVStreamingRecognitionCallback OnStreamingSpeechisRunning;

        private string m_Path;
        internal readonly Queue<string> Finished = new Queue<string>();

        public int ApplyPTTAuthbuffer(byte[] authBuffer)
        {
            return QAVError.OK;
        }

        public int StartRecordingWithStreamingRecognition(string filePath, string language)
        {
            if (m_Path != null)
            {
                return ErrorRecording;
            }
            m_Path = filePath;
            return QAVError.OK;
        }

        public int StopRecording()
        {
            if (m_Path == null)
            {
                return ErrorRecording;
            }
            Finished.Enqueue(m_Path);
            m_Path = null;
            return QAVError.OK;
        }

        internal void Deliver(string filePath)
        {
            OnStreamingSpeechComplete?.Invoke(QAVError.OK, Path.GetFileNameWithoutExtension(filePath), filePath, "");
        }
    }

    public static class QAVAuthBuffer
    {
        public static byte[] GenAuthBuffer(int appId, string roomId, string openId, string authKey)
        {
            return Encoding.UTF8.GetBytes(appId + ":" + roomId + ":" + openId + ":" + authKey);
        }
    }

    public static class QAVNative
    {
        public static void QAVSDK_Poll()
        {
            var ptt = ITMGContext.GetInstance().GetPttCtrl();
            while (ptt.Finished.Count > 0)
            {
                ptt.Deliver(ptt.Finished.Dequeue());
            }
        }
    }
}
