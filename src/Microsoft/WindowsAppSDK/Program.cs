/*
 * Declares compile-time constants that identify one Windows App SDK release and its runtime
 * packages, plus a module initializer that starts the runtime before any other code in the
 * assembly runs. The initializer calls DeploymentManager.Initialize with options that ask for
 * error UI. When the returned status is anything but Ok, it ends the process.
 */
using System;
using System.Runtime.CompilerServices;

namespace Microsoft.WindowsAppSDK
{
    internal class Release
    {
        internal const ushort Major = 1;
        internal const ushort Minor = 5;
        internal const ushort Patch = 1;
        /// <summary>
        /// Major goes into the upper 16 bits and Minor into the lower 16: with 1 and 5 this gives
        /// 0x00010005, or 65541.
        /// </summary>
        internal const uint MajorMinor = (Major << 16) | Minor;

        internal const string Channel = "stable";
        internal const string VersionTag = "";
        internal const string VersionShortTag = "";
        internal const string FormattedVersionTag = "";
        internal const string FormattedVersionShortTag = "";
    }
}

#pragma warning disable SA1649 // File name should match first type name
#pragma warning disable SA1402 // File may only contain a single type
#pragma warning disable SA1601 // Partial elements should be documented

namespace Microsoft.WindowsAppSDK
{
    namespace Runtime
    {
        internal class Identity
        {
            internal const string Publisher = "CN=Microsoft Corporation, O=Microsoft Corporation, L=Redmond, S=Washington, C=US";
            internal const string PublisherId = "8wekyb3d8bbwe";
        }

        internal class Version
        {
            internal const ushort Major = 5001;
            internal const ushort Minor = 214;
            internal const ushort Build = 1843;
            internal const ushort Revision = 0;
            /// <summary>
            /// Each of the four 16-bit parts gets its own 16-bit field of the 64-bit value, Major
            /// highest and Revision lowest. Comparing two packed values therefore orders them the
            /// same way as comparing the parts in turn.
            /// </summary>
            internal const ulong UInt64 = ((ulong)Major << 48) + ((ulong)Minor << 32) + ((ulong)Build << 16) + (ulong)Revision; // 1407657277773774848UL
            internal const string DotQuadString = "5001.214.1843.0";
        }
    }

    namespace Runtime
    {
        namespace Packages
        {
            /// <summary>
            /// The Framework and Main family names embed the 1.5 of Release.Major and Release.Minor
            /// and end in PublisherId, so these literals must change together with those constants.
            /// </summary>
            internal class Framework
            {
                internal const string PackageFamilyName = "Microsoft.WindowsAppRuntime.1.5_8wekyb3d8bbwe";
            }

            internal class Main
            {
                internal const string PackageFamilyName = "MicrosoftCorporationII.WinAppRuntime.Main.1.5_8wekyb3d8bbwe";
            }

            internal class Singleton
            {
                internal const string PackageFamilyName = "MicrosoftCorporationII.WinAppRuntime.Singleton_8wekyb3d8bbwe";
            }
        }
    }

    namespace Runtime.Packages.DDLM
    {
        /// <summary>
        /// Each architecture's name repeats Version.DotQuadString and differs only in the short
        /// suffix before the underscore, so a version bump has to touch all three.
        /// </summary>
        internal class X86
        {
            internal const string PackageFamilyName = "Microsoft.WinAppRuntime.DDLM.5001.214.1843.0-x8_8wekyb3d8bbwe";
        }

        internal class X64
        {
            internal const string PackageFamilyName = "Microsoft.WinAppRuntime.DDLM.5001.214.1843.0-x6_8wekyb3d8bbwe";
        }

        internal class Arm64
        {
            internal const string PackageFamilyName = "Microsoft.WinAppRuntime.DDLM.5001.214.1843.0-a6_8wekyb3d8bbwe";
        }
    }
}

namespace Microsoft.Windows.ApplicationModel.WindowsAppRuntime.DeploymentManagerCS
{
    internal class AutoInitialize
    {
        /// <summary>
        /// The runtime calls this method once, when the assembly loads and before any other code in
        /// it runs, so the deployment check happens before the app starts.
        /// </summary>
        [ModuleInitializer]
        internal static void AccessWindowsAppSDK()
        {
            var options = Options;
            // Options builds fresh settings with OnErrorShowUI set, so a deployment failure can
            // put UI in front of the user before this code sees the result.
            var result = Microsoft.Windows.ApplicationModel.WindowsAppRuntime.DeploymentManager.Initialize(options);

            if (result.Status != Microsoft.Windows.ApplicationModel.WindowsAppRuntime.DeploymentStatus.Ok)
            {
                // Environment.Exit ends the process, using the failed HRESULT as its exit code.
                int hr = result.ExtendedError.HResult;
                Environment.Exit(hr);
                Environment.FailFast($"WindowsAppRuntime.DeploymentManager.Initialize error 0x{{hr:X}}");
            }
        }

        /// <summary>
        /// Built anew on each get, so changes to one returned object never carry over to the next
        /// call.
        /// </summary>
        internal static global::Microsoft.Windows.ApplicationModel.WindowsAppRuntime.DeploymentInitializeOptions Options
        {
            get
            {
                var options = new global::Microsoft.Windows.ApplicationModel.WindowsAppRuntime.DeploymentInitializeOptions();
                options.OnErrorShowUI = true;
                return options;
            }
        }
    }
}

#pragma warning restore SA1402
#pragma warning restore SA1649
#pragma warning restore SA1601
