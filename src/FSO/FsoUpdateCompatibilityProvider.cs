#region Using Directives

using System;
using System.Linq;
using Core.Lib.Interface;
using Core.Modules.OpcServer.Wrapper.OpcAddresses;

#endregion

namespace FirmwareManager.FSO
{
	/// <summary>
	/// FSO update compatibility provider class
	/// </summary>
	/// <seealso cref="IFsoUpdateCompatibilityProvider" />
	public class FsoUpdateCompatibilityProvider : IFsoUpdateCompatibilityProvider
	{
		#region Fields

		// drive FW version OPC item name
		private const string driveFWVersionOpcItemName = "Par.7.5";
		/// <summary>
		/// Any unread or invalid input is logged here and returned as null.
		/// </summary>
		private readonly ICustomLogger logger;
		private readonly IFsoLowestSupportedDriveFirmwareVersions lowestSupportedDriveFirmwareVersions;

		#endregion Fields

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="FsoUpdateCompatibilityProvider"/> class.
		/// </summary>
		/// <param name="logger">Logger instance</param>
		/// <param name="lowestSupportedDriveFirmwareVersions">Configured drive FW versions</param>
		public FsoUpdateCompatibilityProvider(
			ICustomLogger logger,
			IFsoLowestSupportedDriveFirmwareVersions lowestSupportedDriveFirmwareVersions)
		{
			this.logger = logger;
			this.lowestSupportedDriveFirmwareVersions = lowestSupportedDriveFirmwareVersions;
		}

        #endregion Constructors

        #region Public Methods

        /// <inheritdoc />
        public Version GetRequiredDriveFWVersion(FsoModuleType fsoModuleType)
		{
			var version = lowestSupportedDriveFirmwareVersions.GetVersion(fsoModuleType);

			// A null version means no minimum is configured for this module type, which callers
			// treat as an error.
			if (version == null)
			{
				logger.Error($"Unsupported FSO module type {fsoModuleType}");
				return null;
			}

			return version;
		}

		/// <inheritdoc />
		public bool? IsUpdateAllowed(IUiDrive drive, FsoModuleType fsoModuleType)
		{
			// A version can only be read from a drive that is connected and authenticated, so
			// otherwise the result is null rather than false.
			if (drive == null || !drive.IsConnected || !drive.IsUserAuthenticated)
			{
				logger.Error("Invalid arguments, disconnected or unauthenticated drive");
				return null;
			}

			if (!fsoModuleType.IsSupported())
			{
				logger.Error("Unsupported FSO module type");
				return null;
			}

			// The OPC read needs the drive's server as IServer, and any other server object yields
			// null.
			if (!(drive.Server is IServer server))
			{
				logger.Error("Error while getting server for drive");
				return null;
			}

			// read FW version from drive
			var driveFwVersionNumber = server.ReadValue(
				OpcAddress.CreateString(
					drive.Channel,
					drive.DriveNode,
					driveFWVersionOpcItemName));

			if (driveFwVersionNumber == null)
			{
				logger.Error("Could not read drive FW version");
				return null;
			}

			// Major and minor are taken only from the top two bytes, and the lower two bytes are
			// ignored.
			uint driveFwMajor;
			uint driveFwMinor;

			try
			{
				// parse FW version to major.minor version
				// highest byte is major version, next byte is minor version
				var driveFWVersionValue = Convert.ToUInt32(driveFwVersionNumber);
				// For example, 0x02030000 gives major 2 and minor 3.
				driveFwMajor = (driveFWVersionValue >> 24) & 0xFF;
				driveFwMinor = (driveFWVersionValue >> 16) & 0xFF;
			}
			catch
			{
				// The catch covers Convert.ToUInt32 failing on a value that is not numeric or is
				// negative.
				logger.Error($"Could not parse read drive FW version: {driveFwVersionNumber}");
				return null;
			}

			logger.Debug($"Read drive FW version: {driveFwMajor}.{driveFwMinor}");

			return IsUpdateAllowed(driveFwMajor, driveFwMinor, fsoModuleType);
		}

        #endregion Public Methods

        #region Protected, Internal Methods

        /// <summary>
        /// Determines whether [is update allowed] [the specified drive fw major].
        /// </summary>
        /// <param name="driveFwMajor">The drive fw major.</param>
        /// <param name="driveFwMinor">The drive fw minor.</param>
        /// <param name="fsoModuleType">Type of the fso module.</param>
        /// <returns>
        /// Information about module update allowance (true = update enabled false = update disabled null = error)
        /// </returns>
        protected internal bool? IsUpdateAllowed(
		   uint driveFwMajor,
		   uint driveFwMinor,
		   FsoModuleType fsoModuleType)
		{
			// A null minimum for the module type is passed on as null, separate from an explicit
			// false.
			var minimumRequiredVersion = GetRequiredDriveFWVersion(fsoModuleType);

			if (minimumRequiredVersion == null)
			{
				return null;
			}

			// drive FW version is newer than the minimum required FW version
			if (driveFwMajor > minimumRequiredVersion.Major)
			{
				return true;
			}

			// When the majors are equal, the minor decides and is inclusive, so drive 2.3 meets a
			// minimum of 2.3. Only Major and Minor of the configured version are compared.
			if (driveFwMajor == minimumRequiredVersion.Major && driveFwMinor >= minimumRequiredVersion.Minor)
			{
				return true;
			}

			return false;
		}

        #endregion Protected, Internal Methods
    }
}
