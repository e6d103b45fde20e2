namespace sollavex.assistant.client
{
    /// <summary>
    /// State shown for a DN: its call state, its profile, do-not-disturb or not registered.
    /// </summary>
    public enum ConStatus
    {
        NotRegistered,
        InternalCall,
        OnACall,
        AnsweredCall,
        FaxCall,
        QueueCall,
        IVRCall,
        OtherCall,
        Ringing,
        Calling,
        DoNotDisturbON,
        DoNotDisturbOFF,
        ProfAvailable,
        ProfAway,
        ProfOutOfOffice,
        ProfCustom1,
        ProfCustom2
    }
}
