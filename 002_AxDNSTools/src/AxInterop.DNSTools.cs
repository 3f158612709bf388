#pragma warning disable 1591

namespace AxDNSTools {
    
    
    public delegate void _DDgnDictCustomEvents_GetCharacterRectangleEventHandler(object sender, _DDgnDictCustomEvents_GetCharacterRectangleEvent e);
    
    public delegate void _DDgnDictCustomEvents_HiddenBufferStateChangedEventHandler(object sender, _DDgnDictCustomEvents_HiddenBufferStateChangedEvent e);
    
    /// <summary>
    /// HotKeyHappened, PhraseHypothesis, PlaybackNoSpeech and PlaybackNowPlaying recur under the
    /// second prefix below, each with its own delegate and argument type; C# delegate types with
    /// identical shapes do not convert to one another, so an instance of one cannot be passed where
    /// the other is expected.
    /// </summary>
    public delegate void _DDgnDictCustomEvents_HotKeyHappenedEventHandler(object sender, _DDgnDictCustomEvents_HotKeyHappenedEvent e);
    
    public delegate void _DDgnDictCustomEvents_MakeChangesEventHandler(object sender, _DDgnDictCustomEvents_MakeChangesEvent e);
    
    public delegate void _DDgnDictCustomEvents_PhraseHypothesisEventHandler(object sender, _DDgnDictCustomEvents_PhraseHypothesisEvent e);
    
    public delegate void _DDgnDictCustomEvents_PhraseRejectedEventHandler(object sender, _DDgnDictCustomEvents_PhraseRejectedEvent e);
    
    public delegate void _DDgnDictCustomEvents_PlaybackNoSpeechEventHandler(object sender, _DDgnDictCustomEvents_PlaybackNoSpeechEvent e);
    
    public delegate void _DDgnDictCustomEvents_PlaybackNowPlayingEventHandler(object sender, _DDgnDictCustomEvents_PlaybackNowPlayingEvent e);
    
    /// <summary>
    /// This is a separate delegate with its own argument type from the PlaybackNowPlaying handler
    /// above, so each needs its own handler binding.
    /// </summary>
    public delegate void _DDgnDictCustomEvents_PlaybackNowPlayingExEventHandler(object sender, _DDgnDictCustomEvents_PlaybackNowPlayingExEvent e);
    
    public delegate void _DDgnDictEditEvents_CorrectionStateChangedEventHandler(object sender, _DDgnDictEditEvents_CorrectionStateChangedEvent e);
    
    public delegate void _DDgnDictEditEvents_DoCorrectionEventHandler(object sender, _DDgnDictEditEvents_DoCorrectionEvent e);
    
    public delegate void _DDgnDictEditEvents_HotKeyHappenedEventHandler(object sender, _DDgnDictEditEvents_HotKeyHappenedEvent e);
    
    public delegate void _DDgnDictEditEvents_PhraseHypothesisEventHandler(object sender, _DDgnDictEditEvents_PhraseHypothesisEvent e);
    
    public delegate void _DDgnDictEditEvents_PlaybackNoSpeechEventHandler(object sender, _DDgnDictEditEvents_PlaybackNoSpeechEvent e);
    
    public delegate void _DDgnDictEditEvents_PlaybackNowPlayingEventHandler(object sender, _DDgnDictEditEvents_PlaybackNowPlayingEvent e);
    
    public delegate void _DDgnEFTEvents_OnWarningEventHandler(object sender, _DDgnEFTEvents_OnWarningEvent e);
    
    public delegate void _DDgnEFTEvents_ProcessingFailedEventHandler(object sender, _DDgnEFTEvents_ProcessingFailedEvent e);
    
    public delegate void _DDgnEFTEvents_ProgressEventHandler(object sender, _DDgnEFTEvents_ProgressEvent e);
    
    public delegate void _DDgnEngineControlEvents_DialogClosedEventHandler(object sender, _DDgnEngineControlEvents_DialogClosedEvent e);
    
    public delegate void _DDgnEngineControlEvents_DragonBarCommandTriggeredEventHandler(object sender, _DDgnEngineControlEvents_DragonBarCommandTriggeredEvent e);
    
    public delegate void _DDgnEngineControlEvents_DragonBarStatusChangedEventHandler(object sender, _DDgnEngineControlEvents_DragonBarStatusChangedEvent e);
    
    public delegate void _DDgnEngineControlEvents_LanguageChangedEventHandler(object sender, _DDgnEngineControlEvents_LanguageChangedEvent e);
    
    public delegate void _DDgnEngineControlEvents_MimicDoneEventHandler(object sender, _DDgnEngineControlEvents_MimicDoneEvent e);
    
    /// <summary>
    /// These two delegates form the smallest group.
    /// </summary>
    public delegate void _DDgnMicBtnEvents_MicStateEventHandler(object sender, _DDgnMicBtnEvents_MicStateEvent e);
    
    public delegate void _DDgnMicBtnEvents_VUMeterEventHandler(object sender, _DDgnMicBtnEvents_VUMeterEvent e);
    
    /// <summary>
    /// The last three delegates close the set before the warning is restored.
    /// </summary>
    public delegate void _DDgnVCmdEvents_ActionCompleteEventHandler(object sender, _DDgnVCmdEvents_ActionCompleteEvent e);
    
    public delegate void _DDgnVCmdEvents_CommandOtherEventHandler(object sender, _DDgnVCmdEvents_CommandOtherEvent e);
    
    public delegate void _DDgnVCmdEvents_CommandRecognizeEventHandler(object sender, _DDgnVCmdEvents_CommandRecognizeEvent e);
}
#pragma warning restore 1591
