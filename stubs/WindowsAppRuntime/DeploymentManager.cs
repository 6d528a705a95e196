// Stand-in for the Windows App Runtime deployment API (Windows-only, not served here): only the
// members that src/Microsoft/WindowsAppSDK/Program.cs calls. There is no runtime to deploy off
// Windows, so initialization reports Ok.
using System;

namespace Microsoft.Windows.ApplicationModel.WindowsAppRuntime
{
    public enum DeploymentStatus
    {
        Ok
    }

    public class DeploymentInitializeOptions
    {
        public bool OnErrorShowUI { get; set; }
    }

    public class DeploymentResult
    {
        public DeploymentStatus Status { get; init; }

        public Exception ExtendedError { get; init; }
    }

    public static class DeploymentManager
    {
        public static DeploymentResult Initialize(DeploymentInitializeOptions options)
        {
            return new DeploymentResult { Status = DeploymentStatus.Ok };
        }
    }
}
