/*
 * Builds and runs a command-line tool that downloads a loadable, either a single file or a
 * directory, to a PLC at a given IP address. Main runs the startup checks first, then Run builds
 * the parser through InitializeApplication and executes it. Run maps parse errors and unexpected
 * exceptions to int.MaxValue and range-lock failures to their own error code. A parse callback
 * sets the locale and creates the logging provider and logger. The execute callback and Run's
 * handlers read these through shared captured variables, and the execute callback returns 0 for a
 * successful download or 1 for a failed one.
 */
namespace AX.Simatic.PLCLoader.CLI
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Reflection;

    using McMaster.Extensions.CommandLineUtils;
    using McMaster.Extensions.CommandLineUtils.Abstractions;

    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Extensions.Logging;

    using Flock;

    using AX.Simatic.Loader.Download;
    using AX.Simatic.Loader.Download.Online;
    using AX.Verifier;

    /// <summary>
    /// Entry-point of the CLI.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public static class Program
    {
        /// <summary>
        /// IsPublicBuild is set to true in VerifierConfiguration, so this is false and the
        /// --non-overwriting option below is never registered.
        /// </summary>
        internal static bool FeatureNonOverwritingWriteStrategy = !AxVerifier.CheckIsPublicBuild();

        /// <summary>
        /// Checks only the dotted form of four groups of one to three digits each.
        /// </summary>
        private const string ValidIpRegex = @"\b(?:\d{1,3}\.){3}\d{1,3}\b";
        /// <summary>
        /// Used when -l is not given on the command line.
        /// </summary>
        private static LogLevel DefaultAppLogLevel { get; } = LogLevel.Information;

        /// <summary>
        /// The assembly name serves as the application name and as the logger category, and the
        /// version appears in the description.
        /// </summary>
        private static string GetName => Assembly.GetExecutingAssembly().GetName().Name;
        private static string GetVersion => Assembly.GetExecutingAssembly().GetName().Version.ToString();

        /// <summary>
        /// The main method - entry point to the CLI.
        /// </summary>
        /// <param name="args">Cli arguments.</param>
        /// <returns>Exit code.</returns>
        public static int Main(string[] args)
        {
            // Runs before the factory exists; a failed check ends the process through
            // Environment.Exit, so no loader is ever built.
            AxVerifier.RunChecksOnStartup();

            // The factory is disposed once Run returns, whatever the exit code.
            using (var loaderFactory = new SimaticLoaderFactory())
            {
                return Run(args, loaderFactory);
            }
        }

        /// <summary>
        /// The main method - entry point to the CLI.
        /// </summary>
        /// <param name="args">Cli arguments.</param>
        /// <param name="loaderFactory">A factory for loader types.</param>
        /// <returns>Exit code.</returns>
        internal static int Run(string[] args, ISimaticLoaderFactory loaderFactory)
        {
            (var app, var getLogger, var getServiceProvider) = InitializeApplication(loaderFactory);

            try
            {
                // Execute parses, runs the parse callback, validates and then awaits the execute
                // handler, whose 0 or 1 becomes the exit code.
                return app.Execute(args);
            }
            catch (CommandParsingException ex)
            {
                // Parse errors go only to the error stream, because the logger is created after
                // parsing.
                app.Error.WriteLine(ex.Message);
                // int.MaxValue marks a general failure and stays distinct from the 0 and 1 of a
                // completed download.
                return int.MaxValue;
            }
            catch (RangeLockException ex)
            {
                app.Error.WriteLine(ex.Message);
                // The null-conditional call matters because the logger is still null when parsing
                // stopped before the target IP and input were known.
                getLogger()?.LogError(ex, ex.Message);
                // The exception carries its own exit code, which is passed straight to the caller.
                return ex.ErrorCode;
            }
            catch (Exception ex)
            {
                // Other exceptions are only logged, so they produce no output when no logger was
                // created.
                getLogger()?.LogError(ex, ex.Message);
                return int.MaxValue;
            }
            finally
            {
                // Disposing the provider flushes the console log once the last message is written.
                getServiceProvider()?.Dispose();
            }
        }

        /// <summary>
        /// The logger and its provider are assigned later in the parse callback, so they are returned
        /// as functions that read them when Run's exception handlers and its cleanup need them.
        /// </summary>
        private static (CommandLineApplication, Func<ILogger>, Func<ServiceProvider>) InitializeApplication(ISimaticLoaderFactory loaderFactory)
        {
            var app = new CommandLineApplication(PhysicalConsole.Singleton)
            {
                Name = GetName,
                Description = "SLD - AX SIMATIC Loader V" + GetVersion + ".",
            };  
            app.HelpOption();
            app.VersionOptionFromAssemblyAttributes(Assembly.GetExecutingAssembly());
            // Required, so validation rejects a call without it before any download starts.
            var targetIpOption = app.Option<string>("-t|--targetIP", "The target IP address the loadable will be downloaded to.", CommandOptionType.SingleValue)
                .IsRequired()
                .Accepts(p => p.RegularExpression(ValidIpRegex));
            // The path must already exist as a file or directory when the command line is
            // validated.
            var folderOrsimaticAppOption = app.Option<string>("-i|--input", "Either the path to the simaticapp file, or the directory to download.", CommandOptionType.SingleValue)
                .IsRequired()
                .Accepts(p => p.ExistingFileOrDirectory());
            var defaultServerInterface = app.Option<bool>("--default-server-interface", "The default OPC/UA server interface will be downloaded.", CommandOptionType.NoValue);
            CommandOption<string> serverInterfaceXmlPath = null;

            // SingleOrNoValue lets a bare -p parse as a null entry, which
            // DetermineLegitimationPassword turns into an interactive prompt.
            var legitimationPasswordOption = app.Option<string>("-p|--password", "Add a legitimation password for the PLC (e.g. \"-p:MY_PASSWORD\"), note that this password is submitted in clear text."
                + Environment.NewLine + "If you use the flag without value (e.g. \"-p\") a secure prompt will appear and you can enter the password in a safe way.", CommandOptionType.SingleOrNoValue);
            var certificatePath = app.Option<string>("-C|--certificate", "The file containing the certificate for communicating with the PLC.", CommandOptionType.SingleValue)
                .Accepts(p => p.ExistingFile());
            var restartPlcOption = app.Option<string>("-r|--restart", "This flag indicates if the PLC should be restarted after successful download. Default: false.", CommandOptionType.NoValue);
            // Only presence matters for this flag and for -r; the execute handler reads both with
            // HasValue.
            var skipLoadableVerificationOption = app.Option<string>("--no-verification", "This flag indicates that the loadable verification should not be checked; set this flag if you edited the loadable files after compilation. Default: false.", CommandOptionType.NoValue);
            // The true argument makes the level name case-insensitive, so "debug" and "Debug" both
            // parse.
            var logLevel = app.Option<LogLevel>("-l|--log", $"Controls the output verbosity of the loader. Defaults to {DefaultAppLogLevel}{Environment.NewLine}Supported values: {string.Join(", ", Enum.GetNames(typeof(LogLevel)))}.", CommandOptionType.SingleValue)
                .Accepts(p => p.Enum<LogLevel>(true));
            // Adds the option together with a validation rule that blocks execution until the
            // disclaimer is accepted.
            AddSecurityDisclaimerOption(app);
            var localeOption = app.Option<string>("--force-locale", "Override the locale (Thread.CurrentThread.{CurrentCulture,CurrentUICulture}). Intended for testing purposes only.", CommandOptionType.SingleValue);
            // Hidden from help output but still parsed.
            localeOption.ShowInHelpText = false;
            // Stays null when the feature flag is off; the execute handler reads it with a
            // null-conditional and then falls back to the default strategy.
            var nonOverwritingStrategyOption = !FeatureNonOverwritingWriteStrategy ? null : app.Option<bool>("--non-overwriting", "Use non overwriting download strategy to keep TIA program in parallel", CommandOptionType.NoValue);

            // Both are assigned in the parse callback and stay null if it returns early.
            ILogger appLogger = null;
            ServiceProvider serviceProvider = null;

            app.OnParsingComplete(parseResult =>
            {
                if (localeOption.HasValue())
                {
                    var locale = localeOption.ParsedValue;
                    // An unknown culture name throws here, and Run's general handler turns that
                    // into int.MaxValue.
                    Thread.CurrentThread.CurrentCulture = new CultureInfo(locale);
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(locale);
                }

                // Without both required options the call cannot pass validation, so no logging
                // provider is built.
                if (!targetIpOption.HasValue() || !folderOrsimaticAppOption.HasValue())
                {
                    return;
                }

                // The provider stays alive until Run disposes it, after the logger created from it
                // has been used during execution.
                serviceProvider = CreateServiceProvider(logLevel.HasValue() ? logLevel.ParsedValue : DefaultAppLogLevel);
                var loggerFactory = serviceProvider.GetService<ILoggerFactory>();
                // The logger category is the assembly name.
                appLogger = loggerFactory.CreateLogger(GetName);
            });

            app.OnExecuteAsync(async (CancellationToken _) =>
            {
                // A missing -C gives an empty path, so ReadCertificate returns null and the PLC
                // object gets no certificate.
                var plc = loaderFactory.CreatePlc1500(
                    appLogger,
                    targetIpOption.Value(),
                    DetermineLegitimationPassword(legitimationPasswordOption),
                    ReadCertificate(certificatePath?.Value() ?? ""));

                var path = folderOrsimaticAppOption.Value();
                var restartPlc = restartPlcOption.HasValue();
                var verifyLoadable = !skipLoadableVerificationOption.HasValue();
                var legacyDownloadServerInterface = defaultServerInterface.HasValue();
                var serverInterfaceXmlArgument = serverInterfaceXmlPath?.Value() ?? "";

                // The non-overwriting strategy is used only when the option exists and was set;
                // otherwise the default strategy applies.
                IWriteStrategy writeStrategy = (nonOverwritingStrategyOption?.HasValue() ?? false)
                    ? new NonOverwritingWriteStrategy()
                    : new DefaultWriteStrategy();

                // Exceptions from the download are not caught here; they reach Run's handlers.
                bool success = await plc.DownloadAsync(new DownloadOptions(path, restartPlc, verifyLoadable, legacyDownloadServerInterface, serverInterfaceXmlArgument, writeStrategy));
                // The path is resolved against the current directory only for the debug message.
                var fullPath = Path.GetFullPath(folderOrsimaticAppOption.Value());
                appLogger?.LogDebug($"Loadable directory or file: {fullPath}");
                appLogger?.LogInformation(success ? "Download success." : "Download failed.");
                return success ? 0 : 1;
            });

            // The lambdas read the captured variables when they are called, so they see the values
            // the parse callback assigned later.
            return (app, () => appLogger, () => serviceProvider);
        }

        /// <summary>
        /// Returns null for a missing or blank path; read errors propagate to Run's general
        /// handler.
        /// </summary>
        private static byte[] ReadCertificate(string pathToCertificate)
        {
            if (string.IsNullOrWhiteSpace(pathToCertificate))
            {
                return null;
            }
            return File.ReadAllBytes(pathToCertificate);
        }

        /// <summary>
        /// The filter drops anything below the chosen level: with Warning, for example, "Download
        /// success." at Information level is not printed.
        /// </summary>
        private static ServiceProvider CreateServiceProvider(LogLevel logLevel)
        {
            return new ServiceCollection()
                .AddLogging(
                    l => l.AddConsole()
                            .AddFilter(a => a >= logLevel))
                .BuildServiceProvider();
        }

        /// <summary>
        /// The help text points to a disclaimer file when AX_SDK_DIR is set, for example to
        /// sdk/docs/securityDisclaimer.txt for AX_SDK_DIR=sdk, and to the bare phrase otherwise.
        /// </summary>
        private static void AddSecurityDisclaimerOption(CommandLineApplication app)
        {
            string GetSecurityDisclaimerPhrase()
            {
                string GetAbsoluteDocLink()
                {
                    static string GetSdkRoot() => Environment.GetEnvironmentVariable("AX_SDK_DIR");

                    static string GetAbsoluteDocLinkForSdkRoot(string sdkRoot)
                    {
                        var pathParts = new[] { sdkRoot, "docs", "securityDisclaimer.txt" }; // valid also for Linux
                        return Path.Combine(pathParts);
                    }

                    string sdkRoot = GetSdkRoot();
                    // A blank or whitespace-only variable counts as unset.
                    return string.IsNullOrWhiteSpace(sdkRoot) ? null : GetAbsoluteDocLinkForSdkRoot(sdkRoot);
                }

                string absoluteDocLink = GetAbsoluteDocLink();
                bool isSdkRootSpecified = absoluteDocLink != null;
                return isSdkRootSpecified ? $"security disclaimer (available at '{absoluteDocLink}')." : "security disclaimer";
            }

            // The phrase is computed once at registration and reused in both the help text and the
            // validation message.
            string securityDisclaimerPhrase = GetSecurityDisclaimerPhrase();
            string helpText = "Set this option (or the environment variable AX_SLD_ACCEPT_SECURITY_DISCLAIMER)" +
                              $" to confirm that you have read and understood the {securityDisclaimerPhrase}.";

            var acceptSecurityDisclaimerOption = app.Option("--accept-security-disclaimer", helpText, CommandOptionType.NoValue);

            app.OnValidate(context =>
            {
                bool isOptionSet = acceptSecurityDisclaimerOption.HasValue();
                // Any non-blank value accepts the disclaimer, "0" included.
                bool isEnvVariableSet = !string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable("AX_SLD_ACCEPT_SECURITY_DISCLAIMER"));
                bool isValid = isOptionSet || isEnvVariableSet;

                if (isValid)
                {
                    return ValidationResult.Success;
                }

                string message = "Please pass --accept-security-disclaimer" +
                                 " or set the environment variable AX_SLD_ACCEPT_SECURITY_DISCLAIMER" +
                                 $" to confirm that you have read and understood the {securityDisclaimerPhrase}.";

                // A failed validation stops Execute before the download handler runs.
                return new ValidationResult(message);
            });
        }

        private static string DetermineLegitimationPassword(CommandOption<string> passwordOption)
        {
            // Three cases: a bare -p stores a null entry and triggers a prompt, -p:value returns
            // that value, and no -p gives an empty string.
            if (passwordOption.ParsedValues.Count > 0 && passwordOption.ParsedValues[0] == null)
            {
                return Prompt.GetPassword("Please enter password for the PLC:");
            }
            else if (passwordOption.ParsedValues.Count > 0 && passwordOption.ParsedValues[0] != null)
            {
                return passwordOption.ParsedValue;
            }
            else
            {
                return string.Empty;
            }
        }
    }
}
