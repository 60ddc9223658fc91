namespace FunClass
{
    /// <summary>Follows and switches this program's mute state (F6, the mute button).</summary>
    public class Volume2
    {
        /// <summary>Reads whether the program is muted now into heard.mute.</summary>
        public void GetCurrVolume(ProcessHeard heard)
        {
            heard.mute = heard.StartCheck() == true;
        }

        /// <summary>Mutes the program when it isn't, gives it its sound back when it is.</summary>
        public void MuteSetting(ProcessHeard heard)
        {
            heard.AsetRootisMute(!heard.mute);
        }
    }
}
