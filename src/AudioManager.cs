/*
 * Captures microphone audio into a looping clip, encodes it frame by frame with a native encoder
 * and sends each packet through Net. Incoming packets are decoded into a second looping clip that
 * plays once enough samples are queued. Update drives both directions. In Recording mode it
 * consumes at most one frame per call. In Playback mode it starts output at a buffered threshold
 * and stops when playback overtakes the written data. Talk-to-baby swaps the roles, so the client
 * records and the server plays, and the server accepts one client address at a time. StartAudio
 * creates both native coders and StopAudio destroys them, so calls must pair.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;

public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// Opaque native handles. They are created in InitializeRecording and InitializePlayback and
    /// destroyed in StopRecording and StopPlayback.
    /// </summary>
    [DllImport("oposx")]
    private static extern System.IntPtr CreateOpusEncoder();

    [DllImport("oposx")]
    private static extern void DestroyOpusEncoder(System.IntPtr opusEncoder);

    [DllImport("oposx")]
    private static extern System.IntPtr CreateOpusDecoder();

    [DllImport("oposx")]
    private static extern void DestroyOpusDecoder(System.IntPtr opusDecoder);

    /// <summary>
    /// Reads from sampleFrame and writes into opusByteFrame through references to their first
    /// elements. The returned int is used as the encoded byte count.
    /// </summary>
    [DllImport("oposx")]
    private static extern int EncodeAudio(System.IntPtr opusEncoder, ref float fIn, ref byte bOut);

    /// <summary>
    /// Decodes len bytes into sampleFrame through a reference to its first element. The return
    /// value is not used by the callers here.
    /// </summary>
    [DllImport("oposx")]
    private static extern int DecodeAudio(System.IntPtr opusDecoder, ref byte bIn, int len, ref float fOut);
                                               
    private Monitor monitor;
    private Net net;
    private State state;

    private AudioSource output;
    private AudioClip clipPlayback;
    private AudioClip clipRecording;

    private AudioSensitivity audioSensitivity;
    private AudioVolume audioVolume;

    private Transform talkToBaby;
    private TalkToBaby talkToBabyButton;

    /// <summary>
    /// Both circular clips hold LENGTH seconds, so every read and write position wraps at LENGTH
    /// times the frequency.
    /// </summary>
    private static int LENGTH = 2;                                      // seconds
    private static int SERVER_FREQUENCY = 44100;
    private static int CLIENT_FREQUENCY = 44100;
    /// <summary>
    /// Samples that must be queued ahead of the play head before output starts. At 44100 Hz this is
    /// about half a second.
    /// </summary>
    private static int PLAYBACK_THRESHOLD = 22500;

    private static int SERVER_SAMPLE_LENGTH = LENGTH * SERVER_FREQUENCY; // = 88200
    private static int CLIENT_SAMPLE_LENGTH = LENGTH * CLIENT_FREQUENCY; // = 88200
    /// <summary>
    /// Seconds a client must hold talk-to-baby. StopClientTalkToBaby warns when the hold is shorter
    /// than this.
    /// </summary>
    private static float TALK_TO_BABY_MINIMUM_TIME = 1f;

    // Audio
    private enum RecordingModes { stopped, recording, silentrecording };
    public enum Modes { Off, Recording, Playback };
    
    /// <summary>
    /// silentrecording means the microphone keeps running but frames are not sent and the video has
    /// been paused.
    /// </summary>
    private RecordingModes recordingMode = RecordingModes.stopped;
    private AudioManager.Modes mode = AudioManager.Modes.Off;

    /// <summary>
    /// Time of the last loud frame. Frames keep being sent until the transmit-time preference has
    /// elapsed from this point.
    /// </summary>
    private float activityTimer;
    /// <summary>
    /// Read cursor into clipRecording. It advances in whole frames and wraps at
    /// SERVER_SAMPLE_LENGTH.
    /// </summary>
    private int lastMicPos = 0;
    private float sensitivity;

    private string defaultDevice;

    /// <summary>
    /// Gate for Update, which starts a buffer pass only while this is true. Update clears it before
    /// each pass, and each pass sets it again at its end.
    /// </summary>
    private bool encodingTaskCompleted = false;
    private bool isInTalkToBabyMode = false;
    /// <summary>
    /// Address of the client currently talking. String.Empty means no client is talking.
    /// </summary>
    private string ipAddressOfClientInTalkToBaby;
    private float talkToBabyTimer;

    /// <summary>
    /// Playback ring state. playbackBufferOffset is the write cursor and playbackBufferLength
    /// counts samples written. playbackLoopLength counts samples played, and playbackLoopLast keeps
    /// the previous play head.
    /// </summary>
    private int playbackBufferOffset = 0;
    private int playbackLoopDelta = 0;
    private int playbackLoopLast = 0;
    private int playbackLoopLength = 0;
    private int playbackBufferLength = 0;

    /// <summary>
    /// Client count seen at the last send. A change makes BufferRecording resend the continue-video
    /// message.
    /// </summary>
    private int lastConnectedClients = 0;

    private static int OPUS_FRAME_SIZE = 2880;
    private static int OPUS_MAX_BYTE_FRAME_SIZE = 4000;

    /// <summary>
    /// One sample buffer serves both encoding and decoding. Both initializers recreate it with the
    /// same size.
    /// </summary>
    private float[] sampleFrame;
    private byte[] opusByteFrame;
    private int opusByteFrameSize;
    private byte[] opusSendBytes;
    private float[] outputSamples;

    private IntPtr opusEncoder;
    private IntPtr opusDecoder;

    /// <summary>
    /// GCHandles wrapping the native pointers. They are freed alongside the coders in StopRecording
    /// and StopPlayback.
    /// </summary>
    private GCHandle opusEncoderHandle;
    private GCHandle opusDecoderHandle;

    void Awake()
    {
        // transform.Find looks up the child objects by name, so a renamed or missing child makes
        // these lines throw.
        output = GetComponent<AudioSource>();
        talkToBaby = transform.Find("TalkToBaby");
        talkToBabyButton = talkToBaby.GetComponentInChildren<TalkToBaby>();
        audioSensitivity = transform.Find("AudioSensitivity").GetComponent<AudioSensitivity>();
        audioVolume = transform.Find("AudioVolume").GetComponent<AudioVolume>();
    }

    /// <summary>
    /// Must run before SetMode or StartAudio, because both use monitor, net and state.
    /// </summary>
    public void Initialize(Monitor m, Net n, State s)
    {
        monitor = m;
        net = n;
        state = s;

        audioSensitivity.Initialize(state, this);
        audioVolume.Initialize(state, this);
        talkToBabyButton.Initialize(state, this);
    }

    /// <summary>
    /// Resets per-session state. The talk button is shown only in client mode, where Monitor
    /// positions it.
    /// </summary>
    public void SetMode() 
    {
        lastConnectedClients = 0;
        mode = Modes.Off;
        isInTalkToBabyMode = false;

        if (monitor.mode == Monitor.Modes.Server)
        {
            talkToBaby.gameObject.SetActive(false);
        }
        else if (monitor.mode == Monitor.Modes.Client)
        {
            talkToBaby.gameObject.SetActive(true);
            monitor.PositionTalkToBaby(talkToBabyButton);
        }
    }

    private void Update()
    {
        if (mode == Modes.Recording)
        {
            // This gate limits work to one pass per frame, and each pass reads at most
            // OPUS_FRAME_SIZE samples.
            if (encodingTaskCompleted)
            {
                if (recordingMode == RecordingModes.recording || recordingMode == RecordingModes.silentrecording)
                {
                    if (Microphone.IsRecording(defaultDevice))
                    {
                        encodingTaskCompleted = false;

                        if (isInTalkToBabyMode)
                        {
                            BufferRecordingTalkToBaby();
                        }
                        else
                        {
                            BufferRecording();
                        }
                    }
                }
            }
        }
        else if (mode == Modes.Playback)
        {
            // The clip loops over stale data, so output starts only once the queued lead passes
            // PLAYBACK_THRESHOLD.
            if (!output.isPlaying && PlaybackThresholdReached()) StartPlayback();

            if (output.isPlaying)
            {
                audioSensitivity.Display(TestOutputVolume());

                // Advance of the play head since the last frame, corrected for wrap. For example,
                // last 88000 and now 200 gives 88200 - 88000 + 200 = 400.
                playbackLoopDelta = (output.timeSamples >= playbackLoopLast) ? output.timeSamples - playbackLoopLast : CLIENT_SAMPLE_LENGTH - playbackLoopLast + output.timeSamples;
                playbackLoopLength += playbackLoopDelta;
                playbackLoopLast = output.timeSamples;

                // Having played more samples than were written means the queue ran dry.
                // PausePlayback resets the counters, so output waits for the threshold again.
                if (playbackLoopLength > playbackBufferLength)
                {
                    PausePlayback();
                    audioSensitivity.Display(0);
                }
            }
        }
    }

    /// <summary>
    /// Both native coders are created in every mode. Only Recording starts the microphone, while
    /// Playback waits for OpusDecode to fill the clip.
    /// </summary>
    public void StartAudio(AudioManager.Modes m)
    {
        mode = m;

        InitializeRecording();
        InitializePlayback();

        if (mode == Modes.Recording) StartRecording();
    }

    /// <summary>
    /// Ends both directions and destroys the native coders. StartAudio must run again before
    /// further audio use.
    /// </summary>
    public void StopAudio()
    {
        StopRecording();
        StopPlayback();

        mode = AudioManager.Modes.Off;
        isInTalkToBabyMode = false;
        talkToBabyButton.SwitchOff();
    }

    // Recording

    private void InitializeRecording()
    {
        // The stored preference indexes Microphone.devices. An index outside the list, as with no
        // microphone or a removed one, takes the default device (null).
        int device = state.GetPreferenceMicrophoneDevice();
        defaultDevice = device < Microphone.devices.Length ? Microphone.devices[device] : null;
        // The encoding buffers are reallocated on every call, along with a new native encoder.
        sampleFrame = new float[OPUS_FRAME_SIZE];
        opusByteFrame = new byte[OPUS_MAX_BYTE_FRAME_SIZE];

        opusEncoder = CreateOpusEncoder();
        opusEncoderHandle = GCHandle.Alloc(opusEncoder);
    }

    private void StartRecording()
    {
        recordingMode = RecordingModes.recording;

        // Looping capture of LENGTH seconds, so the microphone position wraps back to 0.
        clipRecording = Microphone.Start(defaultDevice, true, LENGTH, SERVER_FREQUENCY);

        // Backdates the timer by a full transmit window so the window is already over at start.
        // Until a loud frame arrives, only the always setting sends.
        activityTimer = Time.time - GetPreferenceTransmitTimeInSeconds();

        lastMicPos = 0;
        encodingTaskCompleted = true;

        ipAddressOfClientInTalkToBaby = String.Empty;
    }

    /// <summary>
    /// Reopens the transmit window from now. It has no effect unless recording.
    /// </summary>
    public void ContinueRecording()
    {
        if (mode == Modes.Recording)
        {
            activityTimer = Time.time;
        }
    }

    /// <summary>
    /// Marks the recording stopped, runs one last buffer pass that can still send a pending frame,
    /// then stops the microphone.
    /// </summary>
    private void PauseRecording()
    {
        recordingMode = RecordingModes.stopped;
        BufferRecording();
        Microphone.End(defaultDevice);
    }

    private void StopRecording()
    {
        PauseRecording();

        DestroyOpusEncoder(opusEncoder);
        opusEncoderHandle.Free();
    }

    // Playback

    private void InitializePlayback()
    {
        // Mono looping clip of CLIENT_SAMPLE_LENGTH samples. OpusDecode writes into it.
        clipPlayback = AudioClip.Create("playback", CLIENT_SAMPLE_LENGTH, 1, CLIENT_FREQUENCY, false, false);
        output.clip = clipPlayback;
        output.loop = true;

        sampleFrame = new float[OPUS_FRAME_SIZE];
        // Scratch buffer of 1024 output samples used by TestOutputVolume.
        outputSamples = new float[1024];

        opusDecoder = CreateOpusDecoder();
        opusDecoderHandle = GCHandle.Alloc(opusDecoder);

        ResetPlayback();
    }

    private void StartPlayback()
    {
        // Start and stop sounds play only when the preference is 0 and no talk-to-baby session is
        // active.
        if (state.GetPreferenceStartStopSound() == 0 && !isInTalkToBabyMode) state.PlaySound(State.Sound.Start);

        output.Play();
    }

    private void PausePlayback()
    {
        // The stop sound plays only if output was actually running.
        if (output.isPlaying && state.GetPreferenceStartStopSound() == 0 && !isInTalkToBabyMode) state.PlaySound(State.Sound.Stop);
        
        output.Stop();

        ResetPlayback();
    }

    private void StopPlayback()
    {
        PausePlayback();

        DestroyOpusDecoder(opusDecoder);
        opusDecoderHandle.Free();
    }

    /// <summary>
    /// Moves the write cursor and the play head to 0 together, so queued-ahead distances start from
    /// the same point.
    /// </summary>
    private void ResetPlayback()
    {
        playbackBufferOffset = 0;
        playbackLoopDelta = 0;
        playbackLoopLast = 0;
        playbackLoopLength = 0;
        playbackBufferLength = 0;
        output.timeSamples = 0;
    }

    private void StartRecordAfterTalkToBaby()
    {
        PausePlayback();
        mode = Modes.Recording;
        StartRecording();
    }

    private void StartPlaybackAfterTalkToBaby()
    {
        PauseRecording();
        ResetPlayback();
        mode = Modes.Playback;
    }

    /// <summary>
    /// The client stops listening, starts its own microphone and asks the server to switch to
    /// playback.
    /// </summary>
    public void StartClientTalkToBaby()
    {
        isInTalkToBabyMode = true;
        StartRecordAfterTalkToBaby();
        net.SendStartServerTalkToBaby();
        talkToBabyTimer = Time.time;
    }

    /// <summary>
    /// Returns the client to playback. For example, starting at 10.0 and stopping at 10.6 shows the
    /// warning, since 10.6 &lt; 11.0.
    /// </summary>
    public void StopClientTalkToBaby()
    {
        isInTalkToBabyMode = false;
        StartPlaybackAfterTalkToBaby();
        net.SendStopServerTalkToBaby();

        if (Time.time < talkToBabyTimer + TALK_TO_BABY_MINIMUM_TIME)
        {
            monitor.ToWarningDialog(state.GetDialog(50));
        }
    }

    /// <summary>
    /// Accepted when no client is talking or the same client asks again. Any other address is only
    /// logged.
    /// </summary>
    public void StartServerTalkToBaby(string ipAddress)
    {
        if (ipAddressOfClientInTalkToBaby == String.Empty || ipAddressOfClientInTalkToBaby == ipAddress)
        {
            isInTalkToBabyMode = true;
            ipAddressOfClientInTalkToBaby = ipAddress;
            StartPlaybackAfterTalkToBaby();
        }
        else
        {
            Game.MyDebug("Only 1 device can TalkToBaby at the same time!");
        }
    }

    /// <summary>
    /// Ignored unless the address is the talking client's or no client is talking. The server then
    /// resumes recording.
    /// </summary>
    public void StopServerTalkToBaby(string ipAddress)
    {
        if (ipAddressOfClientInTalkToBaby == String.Empty || ipAddressOfClientInTalkToBaby == ipAddress)
        {
            ipAddressOfClientInTalkToBaby = String.Empty;
            StartRecordAfterTalkToBaby();
            isInTalkToBabyMode = false;
        }
    }

    /// <summary>
    /// Ends the talk session only when the address matches the talking client.
    /// </summary>
    public void CheckForOpenTalkToBabyConnection(string ipAddress)
    {
        if (ipAddressOfClientInTalkToBaby == ipAddress) StopServerTalkToBaby(ipAddress);
    }

    /// <summary>
    /// Reads one frame only when more than a frame lies between the cursor and the microphone. Wrap
    /// example: cursor 87000 and mic 3000 give a delta of 4200. The frame is read at 87000, and the
    /// cursor moves to 89880, which wraps to 1680.
    /// </summary>
    private void BufferRecording()
    {
        int micPos = Microphone.GetPosition(defaultDevice);
        
        if (micPos != lastMicPos)
        {
            int deltaMicPos;

            if (micPos > lastMicPos)
            {
                deltaMicPos = micPos - lastMicPos;
            }
            else
            {
                deltaMicPos = (SERVER_SAMPLE_LENGTH - lastMicPos) + micPos;
            }

            // Strictly greater, so a gap of exactly one frame waits for the next call.
            if (deltaMicPos > OPUS_FRAME_SIZE)
            {
                clipRecording.GetData(sampleFrame, lastMicPos);
                lastMicPos += OPUS_FRAME_SIZE;

                if (lastMicPos >= SERVER_SAMPLE_LENGTH)
                {
                    lastMicPos -= SERVER_SAMPLE_LENGTH;
                }

                float inputVolumeMax = TestInputVolume();
                
                // Preference 4 sends every frame. Otherwise a frame is sent inside the transmit
                // window or when its peak exceeds sensitivity.
                if (state.GetPreferenceTransmitTime() == 4 || (activityTimer + GetPreferenceTransmitTimeInSeconds()) > Time.time || (inputVolumeMax > sensitivity))
                {
                    recordingMode = RecordingModes.recording;
                    OpusEncode();

                    // Only loud frames extend the window. Frames sent inside the window alone do
                    // not extend it.
                    if (inputVolumeMax > sensitivity) activityTimer = Time.time;

                    if (Net.connectedClients > 0) net.SendAudio(opusSendBytes);

                    // When the client count changes, video is told to continue so new clients
                    // receive it.
                    if (Net.connectedClients != lastConnectedClients) {
                        lastConnectedClients = Net.connectedClients;
                        net.SendContinueVideoToClients();
                    }

                    monitor.ContinueVideo();
                }
                else
                {
                    // Pauses video once per silent stretch, and only when the video preview is not
                    // selected.
                    if (recordingMode != RecordingModes.silentrecording && monitor.isVideoPreviewNotSelected())
                    {
                        monitor.PauseVideo();
                        recordingMode = RecordingModes.silentrecording;
                    }
                } 

                audioSensitivity.Display(inputVolumeMax);
            }
        }

        // Reopens the Update gate even when no frame was read.
        encodingTaskCompleted = true;
    }

    /// <summary>
    /// Uses the same cursor logic as BufferRecording but without the volume gate. Each full frame
    /// is encoded and sent as talk-to-baby audio.
    /// </summary>
    private void BufferRecordingTalkToBaby()
    {
        int micPos = Microphone.GetPosition(defaultDevice);

        if (micPos != lastMicPos)
        {
            int deltaMicPos;

            if (micPos > lastMicPos)
            {
                deltaMicPos = micPos - lastMicPos;
            }
            else
            {
                deltaMicPos = (SERVER_SAMPLE_LENGTH - lastMicPos) + micPos;
            }

            if (deltaMicPos > OPUS_FRAME_SIZE)
            {
                clipRecording.GetData(sampleFrame, lastMicPos);
                lastMicPos += OPUS_FRAME_SIZE;

                if (lastMicPos >= SERVER_SAMPLE_LENGTH)
                {
                    lastMicPos -= SERVER_SAMPLE_LENGTH;
                }

                recordingMode = RecordingModes.recording;
                OpusEncode();

                if (Net.connectedClients > 0) net.SendAudioTalkToBaby(opusSendBytes);
            }

        }

        encodingTaskCompleted = true;
    }

    /// <summary>
    /// Peak absolute amplitude of the current frame. Silence gives 0.
    /// </summary>
    private float TestInputVolume()
    {
        float t = 0;

        for (int i = 0; i < sampleFrame.Length; i++)
        {
            t = Mathf.Max(t, Mathf.Abs(sampleFrame[i]));
        }

        return t;
    }

    private float TestOutputVolume()
    {
        float t = 0;

        // Fills the 1024-sample buffer from channel 0 of what the source is playing now.
        output.GetOutputData(outputSamples, 0);

        for (int i = 0; i < outputSamples.Length; i++)
        {
            t = Mathf.Max(t, Mathf.Abs(outputSamples[i]));
        }

        return t;
    }

    private void OpusEncode()
    {
        opusByteFrameSize = EncodeAudio(opusEncoder, ref sampleFrame[0], ref opusByteFrame[0]);

        // Copies the encoded bytes into a new array sized to the returned count, so the sent
        // packet carries no unused buffer space.
        opusSendBytes = new byte[opusByteFrameSize];
        Array.Copy(opusByteFrame, 0, opusSendBytes, 0, opusByteFrameSize);

        encodingTaskCompleted = true;
    }

    /// <summary>
    /// Measures how far the write cursor lies ahead of the play head around the ring. Example: head
    /// 0 and 8 frames written gives 23040 &gt; 22500, so true, while 7 frames gives 20160, so
    /// false.
    /// </summary>
    private bool PlaybackThresholdReached()
    {
        if (playbackBufferLength != 0)
        {
            int delta = 0;

            if (output.timeSamples < playbackBufferOffset)
                delta = playbackBufferOffset - output.timeSamples;
            else
                delta = CLIENT_SAMPLE_LENGTH - output.timeSamples + playbackBufferOffset;

            if (delta > PLAYBACK_THRESHOLD)
                return true;
            else
                return false;
        }
        else
        {
            return false;
        }
    }

    public void OpusDecode(byte[] opusBytes, string ipAddress)
    {
        // During talk-to-baby, packets from any address other than the talking client are dropped.
        if (isInTalkToBabyMode && ipAddressOfClientInTalkToBaby != ipAddress) return;

        DecodeAudio(opusDecoder, ref opusBytes[0], opusBytes.Length, ref sampleFrame[0]);
        clipPlayback.SetData(sampleFrame, playbackBufferOffset);

        // Both counters advance by the full frame length, assuming each packet decodes to exactly
        // sampleFrame.Length samples.
        playbackBufferLength += sampleFrame.Length;
        playbackBufferOffset += sampleFrame.Length;

        if (playbackBufferOffset >= CLIENT_SAMPLE_LENGTH)
        {
            playbackBufferOffset -= CLIENT_SAMPLE_LENGTH;
        }
    }

    public void SetVolume(float v)
    {
        output.volume = v;
    }

    /// <summary>
    /// Stores the threshold that BufferRecording compares frame peaks against, then recolours the
    /// meter lamps.
    /// </summary>
    public void SetSensitivity(int pos, float s)
    {
        sensitivity = s;

        audioSensitivity.CheckLamps(s);
    }

    /// <summary>
    /// Saves the knob position as a preference and moves the local knob to match.
    /// </summary>
    public void ReceiveSensitivityKnobPos(int pos)
    {
        state.SetPreferenceSensitivityKnobPos(pos);
        audioSensitivity.ReceiveSensitivityKnobPos(pos);
    }

    public void SendSensitivityKnobPos(int pos)
    {
        net.SendSensitivityKnobPos(pos);
    }

    public void ResetAudioActivityTimer()
    {
        activityTimer = Time.time;
    }

    /// <summary>
    /// Maps the preference index to seconds. Index 4 never uses its value, because BufferRecording
    /// tests for 4 before the window.
    /// </summary>
    private int GetPreferenceTransmitTimeInSeconds()
    {
        switch (state.GetPreferenceTransmitTime())
        {
            case 0: // 5 seconds
            {
                return 5;
            }
            case 1: // 15 seconds
            {
                return 15;
            }
            case 2: // 30 seconds
            {
                return 30;
            }
            case 3: // 1 minute
            {
                return 60;
            }
            default: // always
            {
                return 5;   // not needed
            }
        }
    }

    private void OnDisable()
    {
        // A null monitor means Initialize never ran. Audio is stopped only when running, which
        // releases the native coders.
        if (monitor != null)
        {
            if (mode != Modes.Off)
            {
                StopAudio();
            }
        }
    }
}
