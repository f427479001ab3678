using System;
using System.Collections.Generic;
using System.Globalization;
using Brivatec.Sdk.Communication;
using Brivatec.Sdk.Serializers;

namespace Brivatec.Sdk
{
    /// <summary>
    /// Settings and callbacks handed to CommandPipeline.Setup. The device fields travel with a new
    /// session; the callbacks report the session's progress to the game.
    /// </summary>
    public sealed class PipelineOptions
    {
        public string GameCode;
        public string GameVersion;
        public string ServerEndpoint;
        public uint ServerPort;
        public string[] ExternalServiceNames;
        public ISerializer Serializer;

        public string DeviceModel;
        public string DeviceOperatingSystem;
        public string ConnectionType;
        public string DeviceCountryCode;
        public string DeviceLanguage;
        public string GraphicsDeviceName;
        public string GraphicsMemory;
        public string ScreenHeight;
        public string ScreenWidth;
        public string SystemMemory;
        public string AdvertisingIdentifier;

        public Action<SdkTransportError, string> OnError;
        public Action<PrimaryModel, string> OnSessionCreated;
        public Action<ServerStatus> OnServerStatus;
        public Action<byte[]> OnDeviceTokenCreated;
        public Action<Dictionary<string, string>> OnServiceTokensCreated;

        /// <summary>
        /// Fills what the game left unset, so that every device field can be written to the
        /// session message (a null string cannot) and every callback can be called without a check.
        /// The advertising id stays optional.
        /// </summary>
        public void EnsureOptions()
        {
            GameCode = GameCode ?? string.Empty;
            GameVersion = GameVersion ?? string.Empty;
            ExternalServiceNames = ExternalServiceNames ?? new string[0];
            Serializer = Serializer ?? new JsonSerializer();

            DeviceModel = DeviceModel ?? "Unknown";
            DeviceOperatingSystem = DeviceOperatingSystem ?? Environment.OSVersion.ToString();
            ConnectionType = ConnectionType ?? "Unknown";
            DeviceCountryCode = DeviceCountryCode ?? RegionInfo.CurrentRegion.TwoLetterISORegionName;
            DeviceLanguage = DeviceLanguage ?? CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            GraphicsDeviceName = GraphicsDeviceName ?? "Unknown";
            GraphicsMemory = GraphicsMemory ?? "0";
            ScreenHeight = ScreenHeight ?? "0";
            ScreenWidth = ScreenWidth ?? "0";
            SystemMemory = SystemMemory ?? (GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)).ToString(CultureInfo.InvariantCulture);

            OnError = OnError ?? ((error, message) => { });
            OnSessionCreated = OnSessionCreated ?? ((primary, applicationVersion) => { });
            OnServerStatus = OnServerStatus ?? (status => { });
            OnDeviceTokenCreated = OnDeviceTokenCreated ?? (token => { });
            OnServiceTokensCreated = OnServiceTokensCreated ?? (tokens => { });
        }
    }
}
