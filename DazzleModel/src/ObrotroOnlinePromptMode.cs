namespace Dazzle.Model
{
    /// <summary>
    /// Prompt choice for corporate install; IResource exposes it as nullable, non-null only during
    /// install on corporate clients.
    /// </summary>
    public enum ObrotroOnlinePromptMode
    {
        FreeTrial,    // for an installer that just offers connections to MyOffice and MyCitrix
        Corporate,    // for an installer that is offering to upgrade an enterprise installer
        NoPrompt      // if an installer is corporate but thinks it can handle its own upgrading
    }
}
