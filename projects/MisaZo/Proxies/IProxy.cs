namespace MisaZo.Proxies
{
    /// <summary> A generated proxy; its calls go through the options' MethodCall. </summary>
    public interface IProxy
    {
        /// <summary>
        /// Write-only: options can be assigned through this interface but not read back.
        /// </summary>
        ProxyOptions Options { set; }
    }
}
