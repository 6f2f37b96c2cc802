/*
 * Registers the add-in's named commands with Visual Studio and builds its UI: two toolbars, a
 * popup in the main menu with NSIS and Inno Setup submenus, and entries in several context menus.
 * The host then calls QueryStatus and Exec with full command names, made of the add-in ProgID, a
 * dot and one of the name constants below. QueryStatus decides what is shown and enabled from the
 * GiW presence flags, the Solution Explorer selection and the active document. Exec dispatches the
 * command to DelphiLibraryNSIS, DelphiLibraryInnoSetup, ConnectUtilities or the shell.
 * OnConnection caches the DTE and AddIn objects and reads the flags, which must happen before
 * CreateUserInterface runs from OnConnection or OnStartupComplete. The bars built there are kept
 * in fields so OnBeginShutdown can save the toolbars and OnDisconnection can delete the bars and
 * menus.
 */
using Extensibility;
using System;
using EnvDTE;
using EnvDTE80;
using VisualInstaller.Settings;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using veldaTra.Helpers;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using Microsoft.VisualStudio.CommandBars;
using System.Resources;
using AppProtector;
using System.Collections.Generic;

namespace VisualInstaller
{
	//=================================================================================
	/// <summary>
	/// The object for implementing an Add-in.
	/// </summary>
	/// <seealso class='IDTExtensibility2' />
	public class Connect : IDTExtensibility2, IDTCommandTarget
	{
		#region constants
		/// <summary>
		/// Names of the host's own command bars, used as lookup keys in CreateUserInterface, either
		/// directly in the DTE CommandBars collection or through
		/// ConnectUtilities.GetCommandBarByName.
		/// </summary>
		const string coStandardCommandBarNameVS = "Standard";
		/// <summary>
		/// The main menu bar. The add-in popup is inserted into it, and both the Tools entry and
		/// the add-in's own popup bar are searched for inside it.
		/// </summary>
		const string coMenuBarNameVS = "MenuBar";
		const string coToolsCommandBarNameVS = "Tools";
		/// <summary>
		/// The editor context bar, where the MessageBox designer entry is appended.
		/// </summary>
		const string coCodeWindowCommandBarNameVS = "Code Window";
		const string coProjectCommandBarNameVS = "Project";
		/// <summary>
		/// The Solution node context bar, where the New Project from Script entry is appended.
		/// </summary>
		const string coSolutionCommandBarNameVS = "Solution";
		/// <summary>
		/// The context bar for a project that is not loaded. Both Convert entries go here, and
		/// QueryStatus matches such nodes against projects of the unmodeled kind.
		/// </summary>
		const string coUnloadedProjCommandBarNameVS = "Stub Project";
		/// <summary>
		/// A further project context bar for the Convert entries. It is the only host bar that
		/// CreateUserInterface checks for null before use.
		/// </summary>
		const string coProjectNodeCommandBarNameVS = "Project Node";
		// -----simple toolbar for "Graphical Installer for NSIS"
		const string coNSISCommandBarName = "SubMenuNSIS";
		/// <summary>
		/// Caption of the NSIS submenu in the add-in popup. The single ampersand marks the next
		/// letter as the access key.
		/// </summary>
		const string coNSISCommandBarCaption = "&NSIS";
		// -----simple toolbar for "Graphical Installer for Inno Setup"
		const string coInnoSetupCommandBarName = "SubMenuInnoSetup";
		/// <summary>
		/// Caption of the Inno Setup submenu, built the same way as the NSIS one.
		/// </summary>
		const string coInnoSetupCommandBarCaption = "&Inno Setup";
		// -----simple toolbar for "Graphical Installer for Inno Setup"
		const string coConfigureCommandBarCaption = "&Configure";
		/// <summary>
		/// These captions carry an ampersand before the access-key letter. The button-creation code
		/// below takes its captions from the per-command constants further down.
		/// </summary>
		const string coWizardCommandBarCaption = "&Wizard...";
		const string coBitmapCutterCommandBarCaption = "&Run BitmapCutter";
		const string coUserManualCommandBarCaption = "&User Manual";
		const string coWebsiteCommandBarCaption = "&Website";
		const string coAboutCommandBarCaption = "&About...";
		const string coReportBugCommandBarCaption = "&Report Bug";
		const string coSettingsCommandBarCaption = "&Settings...";
		// -----points to VisualInstaller 1 submenu
		const string coVisualInstallerMenuName = "VisualInstallerMenu";
		/// <summary>
		/// The doubled ampersand shows one literal '&amp;' in the menu text, and the '&amp;' before
		/// 'I' makes that letter the access key. CreateUserInterface sets this caption and later
		/// searches the menu bar for it first.
		/// </summary>
		const string coVisualInstallerMenuCaption = "Visual && &Installer";
		/// <summary>
		/// The single-ampersand form of the caption. It is only the second key tried when the
		/// add-in popup's bar is searched again, before the bar name coVisualInstallerMenuName.
		/// </summary>
		const string coVisualInstallerMenuCaptionAA = "Visual & &Installer";
		// -----simple toolbar for "Graphical Installer for NSIS"
		const string coNSISToolbarName = "Visual & Installer - NSIS";
		// -----simple toolbar for "Graphical Installer for Inno Setup"
		const string coInnoSetupToolbarName = "Visual & Installer - Inno Setup";
		// -----Visual Installer commands
		const string coManualCommandNameVI = "ManualCommandVI";
		/// <summary>
		/// Each command has three constants. The name is registered with AddNamedCommand, and the
		/// host then addresses the command as ProgID + "." + name, which is the form QueryStatus
		/// and Exec compare against. The caption labels the menu item and the tooltip shows on
		/// hover.
		/// </summary>
		const string coManualCommandCaptionVI = "&Manual";
		const string coManualCommandTooltipVI = "Display Manual";
		const string coWebsiteCommandNameVI = "WebsiteCommandVI";
		const string coWebsiteCommandCaptionVI = "&Website";
		const string coWebsiteCommandTooltipVI = "Visit Visual & Installer homepage";
		const string coShowTipOfTheDayCommandNameVI = "ShowTipOfTheDayCommandVI";
		const string coShowTipOfTheDayCommandCaptionVI = "&Show Tip of the Day";
		const string coShowTipOfTheDayCommandTooltipVI = "Shows Tip of the Day dialog";
		const string coReportBugCommandNameVI = "ReportBugCommandVI";
		const string coReportBugCommandCaptionVI = "&Report a Bug";
		const string coReportBugCommandTooltipVI = "Send feedback to developers";
		const string coAboutCommandNameVI = "AboutCommandVI";
		const string coAboutCommandCaptionVI = "&About...";
		const string coAboutCommandTooltipVI = "Information about Visual & Installer";
		const string coSettingsCommandNameVI = "SettingsCommandVI";
		const string coSettingsCommandCaptionVI = "&Settings...";
		const string coSettingsCommandTooltipVI = "Visual & Installer settings";
		// -----Graphical Installer for NSIS commands
		const string coConfigureCommandNameNSIS = "ConfigureNSIS";
		/// <summary>
		/// The NSIS and Inno Setup command sets mirror each other. QueryStatus depends on every
		/// NSIS name containing "NSIS" and every Inno Setup name containing "InnoSetup", because
		/// that substring decides whether a missing GiW hides the command.
		/// </summary>
		const string coConfigureCommandCaptionNSIS = "&Configure Graphical Installer";
		const string coConfigureCommandTooltipNSIS = "Show configuration dialog for Graphical Installer for NSIS";
		const string coWizardCommandNameNSIS = "WizardNSIS";
		const string coWizardCommandCaptionNSIS = "&Wizard...";
		const string coWizardCommandTooltipNSIS = "Launch Graphical Installer Wizard for NSIS";
		const string coBitmapCutterCommandNameNSIS = "BitmapCutterNSIS";
		const string coBitmapCutterCommandCaptionNSIS = "&Run BitmapCutter";
		const string coBitmapCutterCommandTooltipNSIS = "Launch BitmapCutter application";
		const string coUserManualCommandNameNSIS = "UserManualNSIS";
		const string coUserManualCommandCaptionNSIS = "&User Manual";
		const string coUserManualCommandTooltipNSIS = "View User Manual";
		const string coWebsiteCommandNameNSIS = "WebsiteCommandNSIS";
		const string coWebsiteCommandCaptionNSIS = "W&ebsite";
		const string coWebsiteCommandTooltipNSIS = "Visit developers' website";
		const string coAboutCommandNameNSIS = "AboutCommandNSIS";
		const string coAboutCommandCaptionNSIS = "&About...";
		const string coAboutCommandTooltipNSIS = "Information about Graphical Installer Wizard for NSIS";
		// -----Graphical Installer for Inno Setup commands
		const string coConfigureCommandNameInnoSetup = "ConfigureInnoSetup";
		/// <summary>
		/// The Inno Setup set uses the same captions and the same button image numbers as the NSIS
		/// set. Only the names and tooltips tell the two apart.
		/// </summary>
		const string coConfigureCommandCaptionInnoSetup = "&Configure Graphical Installer";
		const string coConfigureCommandTooltipInnoSetup = "Show configuration dialog for Graphical Installer for Inno Setup";
		const string coWizardCommandNameInnoSetup = "WizardInnoSetup";
		const string coWizardCommandCaptionInnoSetup = "&Wizard...";
		const string coWizardCommandTooltipInnoSetup = "Launch Graphical Installer Wizard for Inno Setup";
		const string coBitmapCutterCommandNameInnoSetup = "BitmapCutterInnoSetup";
		const string coBitmapCutterCommandCaptionInnoSetup = "&Run BitmapCutter";
		const string coBitmapCutterCommandTooltipInnoSetup = "Launch BitmapCutter application";
		const string coUserManualCommandNameInnoSetup = "UserManualInnoSetup";
		const string coUserManualCommandCaptionInnoSetup = "&User Manual";
		const string coUserManualCommandTooltipInnoSetup = "View User Manual";
		const string coWebsiteCommandNameInnoSetup = "WebsiteCommandInnoSetup";
		const string coWebsiteCommandCaptionInnoSetup = "W&ebsite";
		const string coWebsiteCommandTooltipInnoSetup = "Visit developers' website";
		const string coAboutCommandNameInnoSetup = "AboutCommandInnoSetup";
		const string coAboutCommandCaptionInnoSetup = "&About...";
		const string coAboutCommandTooltipInnoSetup = "Information about Graphical Installer Wizard for Inno Setup";
		// -----Convert VdProject commands
		const string coConvertVdprojectCommandNameInnoSetup = "ConvertVdProjectInnoSetup";
		/// <summary>
		/// Both Convert names also contain "NSIS" or "InnoSetup", so the GiW test in QueryStatus
		/// applies to them first. A later block then resets their status from the Solution Explorer
		/// selection, and that later result is the one that stands.
		/// </summary>
		const string coConvertVdprojectCommandCaptionInnoSetup = "&Convert Setup project into Inno Setup";
		const string coConvertVdprojectCommandTooltipInnoSetup = "Start conversion of VS Setup project (*.vdproj) into Inno Setup project (*.innoproj)";
		const string coConvertVdprojectCommandNameNSIS = "ConvertVdProjectNSIS";
		const string coConvertVdprojectCommandCaptionNSIS = "&Convert Setup project into NSIS";
		const string coConvertVdprojectCommandTooltipNSIS = "Start conversion of VS Setup project (*.vdproj) into Inno Setup project (*.innoproj)";
		// -----helper commands
		const string coMessageBoxTemplateCommandName = "MessageBoxTemplate";
		/// <summary>
		/// This command is placed on the editor context menu. QueryStatus enables it only while the
		/// active document path contains .nsi, .nsh or .iss.
		/// </summary>
		const string coMessageBoxTemplateCommandCaption = "&MessageBox designer";
		const string coMessageBoxTemplateCommandTooltip = "Launch a Designer which creates and inserts MessageBox code into script";
		const string coCreateProjectFromScriptCommandName = "CreateProjectFromScript";
		/// <summary>
		/// This command is placed on the Solution context menu, and QueryStatus enables it
		/// unconditionally. Exec still does nothing unless the license query reports at least one
		/// of the two script kinds.
		/// </summary>
		const string coCreateProjectFromScriptCommandCaption = "&New Project from Script";
		const string coCreateProjectFromScriptCommandTooltip = "Open Script file, parse it and create new Project";
		#endregion

		#region private members
		/// <summary>
		/// Root automation object, set in OnConnection. Command registration, command-bar lookup,
		/// window access and solution access all go through it, so every other method assumes
		/// OnConnection has already run.
		/// </summary>
		DTE mApplicationObject;
		/// <summary>
		/// Supplies ProgID, the prefix the host puts in front of every registered command name. It
		/// is also passed as the owner to AddNamedCommand.
		/// </summary>
		AddIn mAddinInstance;
		/// <summary>
		/// GiW presence flags, assigned only in OnConnection. They hide the toolbars, disable the
		/// submenus and make QueryStatus report matching commands as unsupported. Nothing in this
		/// class refreshes them later in the session.
		/// </summary>
		bool mIsGIWforNSISPresent;
		bool mIsGIWforInnoSetupPresent;
		/// <summary>
		/// Toolbars added as temporary bars in CreateUserInterface. OnBeginShutdown saves their
		/// settings and OnDisconnection deletes them. They stay null if CreateUserInterface fails
		/// before reaching them.
		/// </summary>
		CommandBar mCommandToolbarNSIS;
		CommandBar mCommandToolbarInnoSetup;
		/// <summary>
		/// The add-in popup in the main menu and its two submenus. They are kept so OnDisconnection
		/// can delete them, submenus first and the popup last.
		/// </summary>
		CommandBarPopup mVisualInstallerMenu;
		CommandBarPopup mVisualInstallerMenuSubMenuNSIS;
		CommandBarPopup mVisualInstallerMenuSubMenuInnoSetup;
		/// <summary>
		/// My private list of all commands 
		/// </summary>
		private string[] mAllCommandsNames = new String[] { coManualCommandNameVI, coWebsiteCommandNameVI, coReportBugCommandNameVI, coSettingsCommandNameVI, coAboutCommandNameVI, coShowTipOfTheDayCommandNameVI,
            coConfigureCommandNameNSIS, coWizardCommandNameNSIS, coBitmapCutterCommandNameNSIS, coUserManualCommandNameNSIS, coWebsiteCommandNameNSIS, coAboutCommandNameNSIS,
            coConfigureCommandNameInnoSetup, coWizardCommandNameInnoSetup, coBitmapCutterCommandNameInnoSetup, coUserManualCommandNameInnoSetup, coWebsiteCommandNameInnoSetup, coAboutCommandNameInnoSetup,
            coConvertVdprojectCommandNameInnoSetup, coConvertVdprojectCommandNameNSIS,
            coMessageBoxTemplateCommandName,coCreateProjectFromScriptCommandName};
		#endregion

		#region external functions
		/// <summary>
		/// CALLBACK (not exported) 
		/// Shows my about box
		/// </summary>
		/// <param name="hwnd">parent windows handle</param>
		[UnmanagedFunctionPointerAttribute(CallingConvention.StdCall)]
		private delegate void AboutClick(int hwnd);
		#endregion

		/// <summary>
		/// Implements the constructor for the Add-in object.
		/// Put your initialization code within this method.
		/// </summary>
		public Connect()
		{
		}

		/// <summary>
		/// Implements the OnConnection method of the IDTExtensibility2 interface.
		/// Receives notification that the Add-in is being loaded.
		/// </summary>
		/// <param name='application'>Root object of the host application.</param>
		/// <param name='connectMode'>Describes how the Add-in is being loaded.</param>
		/// <param name='addInInst'>Object representing this Add-in.</param>
		/// <param name='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2' />
		public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
		{
			// Any exception in this method is caught and written to the console. The add-in then
			// stays loaded with whatever fields and UI were set before the failure.
			try
			{
				// Cached before the mode switch, because every later method reads these two
				// fields, including CreateUserInterface, which is called inside the switch.
				mApplicationObject = (DTE)application;
				mAddinInstance = (AddIn)addInInst;
				// ext_cm_Startup only reads the flags, because the host calls OnStartupComplete
				// afterwards and the UI is built there. ext_cm_UISetup does no work at all.
				switch (connectMode)
				{
					// The GiW presence flags are read at startup and after startup, before the UI is
					// built. QueryStatus and CreateUserInterface rely on them.
					case ext_ConnectMode.ext_cm_Startup:
						//detect installed GiW plugins
						mIsGIWforNSISPresent = SettingsManager.Instance.IsGIWforNSISLoaded();
						mIsGIWforInnoSetupPresent = SettingsManager.Instance.IsGIWforInnoSetupLoaded();
						break;

					// A load into an already running host gets no OnStartupComplete call. This
					// branch therefore does every step itself, in order: flags, UI, tip, update
					// check and license check.
					case ext_ConnectMode.ext_cm_AfterStartup:
						//detect installed GiW plugins
						mIsGIWforNSISPresent = SettingsManager.Instance.IsGIWforNSISLoaded();
						mIsGIWforInnoSetupPresent = SettingsManager.Instance.IsGIWforInnoSetupLoaded();
						//create toolbars and menus
						CreateUserInterface();
						//show Tip of The Day
						bool showTipOfTheDay = SettingsManager.Instance.LoadBool(SettingsPath.General, SettingsValues.ShowTipOfTheDay);
						// The tip dialog and the update check are each gated by their own boolean
						// under SettingsPath.General. Both run after the UI exists.
						if (showTipOfTheDay)
						{
							//Shows Tip of the Day
							ConnectUtilities.ShowTipOfTheDay();
						}
						//check for new version
						bool checkForNewVersion = SettingsManager.Instance.LoadBool(SettingsPath.General, SettingsValues.CheckForNewVersion);
						if (checkForNewVersion)
						{
							// ApplicationUpdater compares a remote version description with the
							// add-in's assembly version. System.Version throws on a string it
							// cannot parse, and that exception would end this branch in the outer
							// catch, skipping the license check.
							ApplicationUpdater applicationUpdater = new ApplicationUpdater("http://www.product-site.example/version.xml", new Version(VersionInfo.assemblyVersion));
							applicationUpdater.CheckForUpdate(false);
						}
						//control licensing info
						bool isLicensed = AppProtectorInterface.IsVisualInstallerProductLicensed("Visual & Installer", "1.0.5.4", "103099103105093099117093101115067103105119109117119109117");
						// When the product is not licensed, a trial text is requested first for
						// the NSIS sub-product. The Inno Setup sub-product is asked only if the
						// NSIS text is null or empty. The first non-empty text is shown once, and
						// if both are empty nothing is shown.
						if (isLicensed == false)
						{
							//show Trial mode enviroment message
							String evaluateValue = AppProtectorInterface.TrialModeMessage("Visual & Installer", LicenseProduct.enVisualAndInstaller, LicenseSubProduct.enVisualInstallerNSIS, "1.0.5.4", "{0} (v1.0.5.4) is running in Trial mode. This mode will end in {1} days, then you will have to purchase license.key! ", "103099103105093099117093101115067103105119109117119109117");
							if (string.IsNullOrEmpty(evaluateValue))
							{
								//test Inno Setup
								evaluateValue = AppProtectorInterface.TrialModeMessage("Visual & Installer", LicenseProduct.enVisualAndInstaller, LicenseSubProduct.enVisualInstallerInnoSetup, "1.0.5.4", "{0} (v1.0.5.4) is running in Trial mode. This mode will end in {1} days, then you will have to purchase license.key! ", "103099103105093099117093101115067103105119109117119109117");
								if (!String.IsNullOrEmpty(evaluateValue))
								{
									ApplicationUpdater trialUpdater = new ApplicationUpdater();
									trialUpdater.ShowTrialMessage(evaluateValue);
								}
							}
							else
							{
								ApplicationUpdater trialUpdater = new ApplicationUpdater();
								trialUpdater.ShowTrialMessage(evaluateValue);
							}
						}
						break;

					case ext_ConnectMode.ext_cm_UISetup:
						break;
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.ToString());
			}
		}

		/// <summary>
		/// Enable or disable specific Visual Installer commands
		/// </summary>
		/// <param name="cmdName">command catption</param>
		/// <param name="neededText">enable or disable</param>
		/// <param name="statusOption">vsCommandStatus</param>
		/// <param name="commandText">vsData</param>
		public void QueryStatus(string cmdName, vsCommandStatusTextWanted neededText, ref vsCommandStatus statusOption, ref object commandText)
		{
			//remove GiW commands from context menu if GiW for this scripting language is not present
			if (cmdName.Contains("NSIS") && (mIsGIWforNSISPresent == false))
				statusOption = vsCommandStatus.vsCommandStatusUnsupported;
			else
			{
				// This test runs only when the NSIS test did not match, so a name containing both
				// tokens is decided by the NSIS flag alone. Either way, a command for a missing
				// GiW becomes Unsupported, which removes it from context menus.
				if (cmdName.Contains("InnoSetup") && (mIsGIWforInnoSetupPresent == false))
				{
					statusOption = vsCommandStatus.vsCommandStatusUnsupported;
				}
				else
				{
					// Enables all Visual Installer's commands
					if (neededText == vsCommandStatusTextWanted.vsCommandStatusTextWantedNone)
					{
						// Used only when the host asks for no text. The status starts as
						// Unsupported and the name is compared with ProgID + "." + each of the 22
						// entries in mAllCommandsNames. For example, "<ProgID>.WizardNSIS" with
						// the NSIS GiW present matches entry 7 and becomes Supported and Enabled.
						// When text is wanted, statusOption keeps the value the host passed in.
						statusOption = vsCommandStatus.vsCommandStatusUnsupported;
						for (int i = 0; i < mAllCommandsNames.Length; i++)
						{
							if (cmdName == (mAddinInstance.ProgID + "." + mAllCommandsNames[i]))
							{
								statusOption = vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled;
								break;
							}
						}
					}
				}
			}
			//enable ConvertVdProject command
			if (cmdName == (mAddinInstance.ProgID + "." + coConvertVdprojectCommandNameNSIS) ||
				cmdName == (mAddinInstance.ProgID + "." + coConvertVdprojectCommandNameInnoSetup))
			{
				//control
				statusOption = vsCommandStatus.vsCommandStatusUnsupported;
				//get current window
				try
				{
					// For the two Convert commands the result above is replaced: the status is
					// reset to Unsupported and is only re-enabled when a setup project is among
					// the selected Solution Explorer nodes. The lookup goes through the Solution
					// Explorer tool window by its well-known kind constant.
					EnvDTE.Window windowCurrent = mApplicationObject.Windows.Item(EnvDTE.Constants.vsWindowKindSolutionExplorer);
					if (windowCurrent != null)
					{
						// The Solution Explorer window's Object is its UIHierarchy. Its
						// SelectedItems holds the selected tree nodes as UIHierarchyItem objects.
						UIHierarchy uiHierarchyCurrent = windowCurrent.Object as UIHierarchy;
						if (uiHierarchyCurrent != null)
						{
							//search selected items for file name containing ".vdproj"
							Array selectedItems = uiHierarchyCurrent.SelectedItems as Array;
							// Each selected node falls into one of three cases. A loaded Project
							// is tested directly. A ProjectItem is ignored. Anything else, such as
							// an unloaded project node, is matched by name against the solution's
							// projects. A match in the first case ends the whole loop; a match in
							// the third ends only the inner search, and nothing later sets the
							// status back.
							foreach (UIHierarchyItem uiItem in selectedItems)
							{
								if (uiItem.Object is EnvDTE.Project)
								{
									//je projekt
									Project project = uiItem.Object as EnvDTE.Project;
									// A project is skipped only when all three tests fail, so one
									// hit is enough. For example, a unique name "Setup1.vdproj"
									// passes the second test whatever its Kind is. The Kind
									// comparison against the setup project GUID ignores case.
									if ((StringUtils.Contains_IC(project.FullName, ".vdproj") == false) &&
										(StringUtils.Contains_IC(project.UniqueName, ".vdproj") == false) &&
										(String.Compare(project.Kind, ProjectsGuids.guidVdSetupProject, true) != 0))
										continue;
									//enable menu item (project is Setup project)
									statusOption = vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled;
									break;
								}
								else
								{
									//is project item
									if (!(uiItem.Object is ProjectItem))
									{
										//can be project file (that is not loaded at the moment)
										//get solution
										Solution2 solutionProject = mApplicationObject.Solution as Solution2;
										//find project item contained in selectedItems
										foreach (Project project in solutionProject.Projects)
										{
											// Unloaded projects report the unmodeled kind. The
											// name test checks that the project name contains the
											// node name, not that they are equal, so a node
											// "Setup" would also match a project "Setup2". The
											// second test then requires ".vdproj" in the name or
											// the unique name.
											if (project.Kind == EnvDTE.Constants.vsProjectKindUnmodeled && project.Name.Contains(uiItem.Name))
											{
												if ((StringUtils.Contains_IC(project.Name, ".vdproj")) || (StringUtils.Contains_IC(project.UniqueName, ".vdproj")))
												{
													//enable menu item (project is Setup project)
													statusOption = vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled;
													break;
												}
											}

										}
									}
								}
							}
						}
					}
				}
				catch (Exception ex)
				{
					// A COM or cast failure while reading the selection is only traced. The status
					// stays at the Unsupported value set just before, so the Convert entry is
					// hidden.
					Trace.WriteLine("[VisualInstaller] QueryStatus('" + cmdName + "'): " + ex.Message);
				}
			}
			//enable MessageBoxTemplate command
			if (cmdName == (mAddinInstance.ProgID + "." + coMessageBoxTemplateCommandName))
			{

				// The MessageBox designer check reaches ActiveDocument through the solution's
				// DTE2. If the solution object is null, statusOption is left as computed above.
				// Otherwise it becomes Unsupported unless the active document path contains one of
				// the three script extensions as a substring, so "C:\s\setup.iss" passes and
				// "setup.nsh.bak" passes too.
				Solution2 solutionProject = mApplicationObject.Solution as Solution2;
				if (solutionProject != null)
				{
					DTE2 dte2 = (DTE2)solutionProject.DTE;
					statusOption = vsCommandStatus.vsCommandStatusUnsupported;
					if ((dte2 != null) && (dte2.ActiveDocument != null))
					{
						String fileName = dte2.ActiveDocument.FullName;
						if (!String.IsNullOrEmpty(fileName))
						{
							//scripts
							if ((StringUtils.Contains_IC(fileName, ".nsi")) ||
								(StringUtils.Contains_IC(fileName, ".nsh")) ||
								(StringUtils.Contains_IC(fileName, ".iss")))
								statusOption = vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled;
						}
					}
				}
			}
			//enable CreateProjectFrom command
			if (cmdName == (mAddinInstance.ProgID + "." + coCreateProjectFromScriptCommandName))
				statusOption = vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled;
		}

		/// <summary>
		/// Execute Visual Installer commands
		/// </summary>
		/// <param name="cmdName">command caption</param>
		/// <param name="executeOption">vsCommandExecOption</param>
		/// <param name="varIn">vsData (VS 2005)</param>
		/// <param name="varOut">vsData (VS 2005)</param>
		/// <param name="handled">returns true if command is handled</param>
		public void Exec(String cmdName, vsCommandExecOption executeOption, ref object varIn, ref object varOut, ref bool handled)
		{
			// handled starts false, so the host treats any unmatched name, or any call with an
			// option other than DoDefault, as not handled here. Each branch compares against one
			// full name and returns after its action, so at most one branch runs per call.
			handled = false;
			if (executeOption == vsCommandExecOption.vsCommandExecOptionDoDefault)
			{
				//VI
				if (cmdName == (mAddinInstance.ProgID + "." + coManualCommandNameVI))
				{
					handled = true;
					// The help file name is appended straight to the registry path, so that path
					// must end with a separator: "C:\Tools\" gives "C:\Tools\VisualInstaller.chm".
					// Process.Start opens the file with its associated viewer.
					System.Diagnostics.Process.Start(SettingsManager.Instance.ReadPathFromRegistry() + "VisualInstaller.chm");
					return;
				}
				if (cmdName == (mAddinInstance.ProgID + "." + coWebsiteCommandNameVI))
				{
					handled = true;
					// Process.Start passes a URL string to the shell, which opens it in the
					// registered handler. The Report Bug branch below does the same with a mailto
					// string.
					System.Diagnostics.Process.Start("http://www.product-site.example/");
					return;
				}
				if (cmdName == (mAddinInstance.ProgID + "." + coShowTipOfTheDayCommandNameVI))
				{
					handled = true;
					ConnectUtilities.ShowTipOfTheDay();
					return;
				}
				if (cmdName == (mAddinInstance.ProgID + "." + coReportBugCommandNameVI))
				{
					handled = true;
					System.Diagnostics.Process.Start("mailto:support@vendor.example?subject=Visual Installer bug report&body=I found a bug in your software. This happened:");
					return;
				}
				if (cmdName == (mAddinInstance.ProgID + "." + coSettingsCommandNameVI))
				{
					handled = true;
					ConnectUtilities.ShowSettings();
					return;
				}
				if (cmdName == (mAddinInstance.ProgID + "." + coAboutCommandNameVI))
				{
					handled = true;
					// Show opens the About form modelessly, so Exec returns while the form stays
					// open.
					FormAbout formAbout = new FormAbout();
					formAbout.Show();
					return;
				}
				//NSIS
				if (cmdName == (mAddinInstance.ProgID + "." + coConfigureCommandNameNSIS))
				{
					handled = true;
					// Each native call gets the host's main window handle, cast to int, as the
					// parent for its own dialogs. The bitmap, manual, website and about branches
					// below do the same.
					DelphiLibraryNSIS.ConfigureClick((int)System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle);
					return;
				}
				if (cmdName == (mAddinInstance.ProgID + "." + coWizardCommandNameNSIS))
				{
					//get active document
					DTE2 dte2 = (DTE2)((Solution2)mApplicationObject.Solution).DTE;
					//prepare
					handled = true;
					String newNsiFile = String.Empty;
					IntPtr currentScriptBuffer = IntPtr.Zero;
					//call delphi library to open & show wizard with current .nsi file
					String currentNsiFile = string.Empty;
					// The open document is handed to the wizard only when its path contains
					// ".nsi"; otherwise an empty string is passed. An open "setup.nsi" is passed
					// on, while an open "Program.cs" gives "".
					if ((dte2 != null) && (dte2.ActiveDocument != null))
					{
						currentNsiFile = dte2.ActiveDocument.FullName;
						//test if active document is script file
						if (!StringUtils.Contains_IC(currentNsiFile, ".nsi"))
							currentNsiFile = String.Empty;
					}
					// On success WizardClick fills currentScriptBuffer with a native ANSI string
					// naming the generated script. It is copied into a managed string first and
					// only then handed back to BlockFree, so this order must be kept. BlockFree is
					// also called when WizardClick returns false, with whatever the out parameter
					// then holds.
					if (DelphiLibraryNSIS.WizardClick((int)System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle,
													  out currentScriptBuffer,
													  currentNsiFile))
					{
						//script file was succesfully generated
						newNsiFile = Marshal.PtrToStringAnsi(currentScriptBuffer);
					}
					//free memory used by memory buffer
					DelphiLibraryNSIS.BlockFree(currentScriptBuffer);
					//create new project and load generated script
					Solution2 solutionProject = (Solution2)mApplicationObject.Solution;
					String templatePath = String.Empty;
					try
					{
						// Looks up the registered "NSISProject.zip" template for the "nsisproj"
						// language. On failure the reason is shown and templatePath stays empty,
						// which skips project creation below.
						templatePath = solutionProject.GetProjectTemplate("NSISProject.zip", "nsisproj");
					}
					catch (Exception ex)
					{
						templatePath = String.Empty;
						MessageBox.Show("Cannot load NSISProject template!" + "\n" + "Reason: " + ex.Message, coNSISToolbarName, MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
					// A project is created only when the wizard returned a path and the template
					// was found. Cancelling the wizard or a missing template ends the command
					// here.
					if ((!String.IsNullOrEmpty(newNsiFile)) && (!String.IsNullOrEmpty(templatePath)))
					{
						//new solution name
						FileInfo fileInfo = new FileInfo(newNsiFile);
						// The project is named after the generated file minus its last four
						// characters, which assumes a dot and a three-letter extension. For
						// example, "C:\Scripts\MySetup.nsi" gives project "MySetup", created in
						// "C:\Scripts".
						string solutionName = fileInfo.Name.Substring(0, fileInfo.Name.Length - 4);
						//execute
						try
						{
							// Passing false for Exclusive adds the project to the open solution
							// instead of closing it. If this throws, the error is shown and the
							// search below still runs, but it only acts on a project that matches
							// by both name and kind.
							solutionProject.AddFromTemplate(templatePath, fileInfo.DirectoryName, solutionName, false);
						}
						catch (Exception ex)
						{
							MessageBox.Show("Cannot create new NSISProject!" + "\n" + "Reason: " + ex.Message, coNSISToolbarName, MessageBoxButtons.OK, MessageBoxIcon.Error);
						}
						//search for project kind "{040ECBDE-118F-47B7-BE98-E6E3FFCE59D0}"
						foreach (Project item in solutionProject.Projects)
						{
							// The new project is found by the derived name plus the NSIS project
							// kind GUID, with the GUID compared ignoring case. Only the first such
							// project is changed, because of the break below.
							if ((item.Name == solutionName) && (String.Compare(item.Kind, ProjectsGuids.guidNSISProject, true) == 0))
							{
								//add fileName
								item.ProjectItems.AddFromFile(newNsiFile);
								//expecting that generated file will have .nsi extension
								//so change it into .graphics.nsh
								String fileName = newNsiFile.Substring(0, newNsiFile.Length - 4);
								// The companion file keeps the generated script's path without its
								// extension: "C:\Scripts\MySetup.nsi" becomes
								// "C:\Scripts\MySetup.graphics.nsh". It is added only if it
								// already exists on disk.
								fileName += ".graphics.nsh";
								//test if file exists
								if (File.Exists(fileName) == true)
									//add graphics script
									item.ProjectItems.AddFromFile(fileName);
								// The template's own "Script.nsi" item is removed from the
								// project, and its file, at index 1 of get_FileNames (the first
								// file), is deleted from disk. Item throws if the template has no
								// such item, and nothing in Exec catches that.
								ProjectItem projItem = item.ProjectItems.Item("Script.nsi");
								String filePathName = projItem.get_FileNames(1);
								projItem.Remove();
								//delete file
								File.Delete(filePathName);
								break;
							}
						}
					}
					return;
				}
				if (cmdName == (mAddinInstance.ProgID + "." + coBitmapCutterCommandNameNSIS))
				{
					handled = true;
					// The remaining NSIS commands need nothing from the host beyond the parent
					// window handle. The native side decides what to open.
					DelphiLibraryNSIS.RunBitmapCutterClick((int)System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle);
					return;
				}
				if (cmdName == (mAddinInstance.ProgID + "." + coUserManualCommandNameNSIS))
				{
					handled = true;
					DelphiLibraryNSIS.ManualClick((int)System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle);
					return;
				}
				if (cmdName == (mAddinInstance.ProgID + "." + coWebsiteCommandNameNSIS))
				{
					handled = true;
					DelphiLibraryNSIS.WebsiteClick((int)System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle);
					return;
				}
				if (cmdName == (mAddinInstance.ProgID + "." + coAboutCommandNameNSIS))
				{
					handled = true;
					DelphiLibraryNSIS.AboutClick((int)System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle);
					return;
				}
				//Inno Setup
				if (cmdName == (mAddinInstance.ProgID + "." + coConfigureCommandNameInnoSetup))
				{
					handled = true;
					// The Inno Setup branches repeat the NSIS ones against DelphiLibraryInnoSetup,
					// with ".iss" in place of ".nsi" and "innoproj" in place of "nsisproj".
					DelphiLibraryInnoSetup.ConfigureClick((int)System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle);
					return;
				}
				if (cmdName == (mAddinInstance.ProgID + "." + coWizardCommandNameInnoSetup))
				{
					//get active document
					DTE2 dte2 = (DTE2)((Solution2)mApplicationObject.Solution).DTE;
					//prepare
					handled = true;
					String newIssFile = String.Empty;
					IntPtr currentScriptBuffer = IntPtr.Zero;
					//call delphi library to open & show wizard with current .iss file
					String currentIssFile = string.Empty;
					// Only a document whose path contains ".iss" is passed to the wizard; any
					// other document gives an empty string.
					if ((dte2 != null) && (dte2.ActiveDocument != null))
					{
						currentIssFile = dte2.ActiveDocument.FullName;
						//test if active document is script file
						if (StringUtils.Contains_IC(currentIssFile, ".iss") == false)
							currentIssFile = String.Empty;
					}
					// As in the NSIS branch, the ANSI path is copied out of the native buffer
					// before BlockFree releases it.
					if (DelphiLibraryInnoSetup.WizardClick((int)System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle,
														   out currentScriptBuffer,
														   currentIssFile))
					{
						//script file was succesfully generated
						newIssFile = Marshal.PtrToStringAnsi(currentScriptBuffer);
					}
					//free memory used by memory buffer
					DelphiLibraryInnoSetup.BlockFree(currentScriptBuffer);
					//create new project and load generated script
					Solution2 solutionProject = (Solution2)mApplicationObject.Solution;
					String templatePath = String.Empty;
					try
					{
						templatePath = solutionProject.GetProjectTemplate("InnoSetupProject.zip", "innoproj");
					}
					catch (Exception ex)
					{
						templatePath = String.Empty;
						MessageBox.Show("Cannot load InnoSetupProject template!" + "\n" + "Reason: " + ex.Message, coInnoSetupToolbarName, MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
					if ((!String.IsNullOrEmpty(newIssFile)) && (!String.IsNullOrEmpty(templatePath)))
					{
						//new solution name
						FileInfo fileInfo = new FileInfo(newIssFile);
						// Same naming rule: "D:\Inst\App.iss" gives project "App" in "D:\Inst".
						String solutionName = fileInfo.Name.Substring(0, fileInfo.Name.Length - 4);
						//execute
						try
						{
							solutionProject.AddFromTemplate(templatePath, fileInfo.DirectoryName, solutionName, false);
						}
						catch (Exception ex)
						{
							MessageBox.Show("Cannot create new InnoSetupProject!" + "\n" + "Reason: " + ex.Message, coInnoSetupToolbarName, MessageBoxButtons.OK, MessageBoxIcon.Error);
						}
						//search for project kind "{3B84926E-F739-4306-9FA2-3627D2E8779A}"
						foreach (Project item in solutionProject.Projects)
						{
							// Matched by the derived name and the Inno Setup project kind GUID,
							// ignoring case.
							if ((item.Name == solutionName) && (String.Compare(item.Kind, ProjectsGuids.guidInnoSetupProject, true) == 0))
							{
								//add fileName
								item.ProjectItems.AddFromFile(newIssFile);
								//expecting that generated file will have .iss extension
								//so change it into .graphics.iss
								String fileName = newIssFile.Substring(0, newIssFile.Length - 4);
								// The companion file here is ".graphics.iss": "D:\Inst\App.iss"
								// becomes "D:\Inst\App.graphics.iss". The template placeholder
								// removed below is "Script.iss".
								fileName += ".graphics.iss";
								//test if file exists
								if (File.Exists(fileName) == true)
									//add graphics script
									item.ProjectItems.AddFromFile(fileName);
								ProjectItem projItem = item.ProjectItems.Item("Script.iss");
								String filePathName = projItem.get_FileNames(1);
								projItem.Remove();
								//delete file
								File.Delete(filePathName);
								break;
							}
						}
					}
					return;
				}
				if (cmdName == (mAddinInstance.ProgID + "." + coBitmapCutterCommandNameInnoSetup))
				{
					handled = true;
					DelphiLibraryInnoSetup.RunBitmapCutterClick((int)System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle);
					return;
				}
				if (cmdName == (mAddinInstance.ProgID + "." + coUserManualCommandNameInnoSetup))
				{
					handled = true;
					DelphiLibraryInnoSetup.ManualClick((int)System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle);
					return;
				}
				if (cmdName == (mAddinInstance.ProgID + "." + coWebsiteCommandNameInnoSetup))
				{
					handled = true;
					DelphiLibraryInnoSetup.WebsiteClick((int)System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle);
					return;
				}
				if (cmdName == (mAddinInstance.ProgID + "." + coAboutCommandNameInnoSetup))
				{
					handled = true;
					DelphiLibraryInnoSetup.AboutClick((int)System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle);
					return;
				}
				//ConvertVdProject
				if (cmdName == (mAddinInstance.ProgID + "." + coConvertVdprojectCommandNameNSIS))
				{
					handled = true;
					// The boolean chooses the target script kind: false for NSIS here, true for
					// Inno Setup below. mApplicationObject is passed by ref, so the utility
					// receives the field itself rather than a copy of the reference.
					ConnectUtilities.ExecConvertVdProjectCommand(ref mApplicationObject, false);
					return;
				}
				if (cmdName == (mAddinInstance.ProgID + "." + coConvertVdprojectCommandNameInnoSetup))
				{
					handled = true;
					ConnectUtilities.ExecConvertVdProjectCommand(ref mApplicationObject, true);
					return;
				}
				//MsgBox Designer Command
				if (cmdName == (mAddinInstance.ProgID + "." + coMessageBoxTemplateCommandName))
				{
					handled = true;
					// The designer works on the active editor, which QueryStatus has already
					// limited to documents with .nsi, .nsh or .iss in the path.
					ConnectUtilities.ExecMessageBoxTemplateCommand(ref mApplicationObject);
					return;
				}

				//CreateProjectFromScript Command
				if (cmdName == (mAddinInstance.ProgID + "." + coCreateProjectFromScriptCommandName))
				{
					handled = true;
					bool foundNsis, foundInno;
					// License details are queried every time this command runs. The two out flags
					// decide whether anything happens, and they are passed on in Inno-then-NSIS
					// order, which is the reverse of how they come back.
					AppProtectorInterface.GetVisualInstallerProductLicensedDetails("Visual & Installer", "1.0.5.4", "103099103105093099117093101115067103105119109117119109117", out foundNsis, out foundInno);
					if (foundNsis || foundInno)
						ConnectUtilities.ExecCreateProjectFromScriptCommand(ref mApplicationObject, foundInno, foundNsis);
				}
			}
		}

		/// <summary>
		/// This method is called when the Add-in is being unloaded.
		/// </summary>
		/// <param name='removeMode'>Describes why the Add-in is being unloaded.</param>
		/// <param name='custom'>
		/// Array of parameters that are dependent on the host application. 
		/// There are no defined values for this parameter, and it can be passed to the Add-in 
		/// by the OnConnected method of the IDTAddInInstance interface.
		/// </param>
		/// <seealso class='OnConnection' />
		public void OnDisconnection(ext_DisconnectMode RemoveMode, ref Array custom)
		{
			try
			{
				switch (RemoveMode)
				{
					// The empty HostShutdown label falls through to the UserClosed body, so both
					// modes remove the UI. Any other unload mode leaves the bars in place.
					case ext_DisconnectMode.ext_dm_HostShutdown:

					// Deletion runs toolbars first, then the two submenus, then the main popup.
					// Delete(true) deletes each popup control as temporary. The fields are not
					// cleared afterwards.
					case ext_DisconnectMode.ext_dm_UserClosed:
						//Delete command bars
						if (mCommandToolbarNSIS != null)
							mCommandToolbarNSIS.Delete();
						if (mCommandToolbarInnoSetup != null)
							mCommandToolbarInnoSetup.Delete();
						//Delete menu bars
						if (mVisualInstallerMenuSubMenuNSIS != null)
							mVisualInstallerMenuSubMenuNSIS.Delete(true);
						if (mVisualInstallerMenuSubMenuInnoSetup != null)
							mVisualInstallerMenuSubMenuInnoSetup.Delete(true);
						//VI
						if (mVisualInstallerMenu != null)
							mVisualInstallerMenu.Delete(true);

						break;
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.ToString());
			}

		}

		/// <summary>
		/// Implements the OnBeginShutdown method of the IDTExtensibility2 interface.
		/// Receives notification that the host application is being unloaded.
		/// </summary>
		/// <param name='custom'>
		/// Array of parameters that are host application specific.
		/// </param>
		/// <seealso class='IDTExtensibility2' />		
		public void OnBeginShutdown(ref Array custom)
		{
			//save setup toolbars
			ConnectUtilities.SaveCommandBarSettings(ref mCommandToolbarNSIS);
			// Both toolbars are saved before OnDisconnection deletes them. LoadCommandBarSettings
			// in the next CreateUserInterface reads those settings back. The fields are passed by
			// ref and are null if the UI build never reached them.
			ConnectUtilities.SaveCommandBarSettings(ref mCommandToolbarInnoSetup);
		}

		/// <summary>
		/// Implements the OnAddInsUpdate method of the IDTExtensibility2 interface. 
		/// Receives notification when the collection of Add-ins has changed.
		/// </summary>
		/// <param name='custom'>
		/// Array of parameters that are host application specific. 
		/// There are no defined values for this parameter, and it can be passed to the Add-in 
		/// by the OnConnected method of the IDTAddInInstance interface.
		/// </param>		
		/// <seealso class='IDTExtensibility2' />
		public void OnAddInsUpdate(ref Array custom)
		{
		}

		/// <summary>
		/// Implements the OnStartupComplete method of the IDTExtensibility2 interface. 
		/// Receives notification that the host application has completed loading.
		/// </summary>
		/// <param name='custom'>
		/// Array of parameters that are host application specific. 
		/// There are no defined values for this parameter, and it can be passed to the Add-in 
		/// by the OnConnected method of the IDTAddInInstance interface.
		/// </param>
		public void OnStartupComplete(ref Array custom)
		{
			//create toolbars and menus
			CreateUserInterface();
			//show Tip of The Day (every connection to application)
			bool showTipOfTheDay = SettingsManager.Instance.LoadBool(SettingsPath.General, SettingsValues.ShowTipOfTheDay);
			// Runs the AfterStartup steps of OnConnection except the license check. It serves the
			// ext_cm_Startup case, where OnConnection only read the GiW flags.
			if (showTipOfTheDay)
			{
				//Shows Tip of the Day
				ConnectUtilities.ShowTipOfTheDay();
			}
			//check for new version
			bool checkForNewVersion = SettingsManager.Instance.LoadBool(SettingsPath.General, SettingsValues.CheckForNewVersion);
			if (checkForNewVersion)
			{
				//Checks for new version of Visual Installer & Product by version.xml (every connection to application)
				ApplicationUpdater applicationUpdater = new ApplicationUpdater("http://www.product-site.example/version.xml", new Version(VersionInfo.assemblyVersion));
				applicationUpdater.CheckForUpdate(false);
			}
		}

		/// <summary>
		/// Creates interface elements (menus toolbars) in Visual Studio
		/// </summary>
		public void CreateUserInterface()
		{
			//helpers
			//VI
			Command commandManual = null;
			Command commandWebsite = null;
			Command commandTipOfTheDay = null;
			Command commandReportBug = null;
			Command commandSettings = null;
			Command commandAbout = null;
			//NSIS
			Command commandConfigureNSIS = null;
			Command commandWizardNSIS = null;
			Command commandBitmapCutterNSIS = null;
			Command commandUserManualNSIS = null;
			Command commandWebsiteNSIS = null;
			Command commandAboutNSIS = null;
			//InnoSetup
			Command commandConfigureInnoSetup = null;
			Command commandWizardInnoSetup = null;
			Command commandBitmapCutterInnoSetup = null;
			Command commandUserManualInnoSetup = null;
			Command commandWebsiteInnoSetup = null;
			Command commandAboutInnoSetup = null;
			//Convert
			Command commandConvertVdprojectInnoSetup = null;
			Command commandConvertVdprojectNSIS = null;
			//MsgBox designer
			Command commandMessageBoxTemplate = null;
			//create new project from script
			Command commandCreateProjectFromScript = null;
			//command bars
			CommandBar menuCommandBar = null;
			CommandBar toolsCommandBar = null;
			CommandBar codeWindowCommandBar = null;
			CommandBar projectCommandBar = null;
			CommandBar unloadedProjectCommandBar = null;
			CommandBar solutionCommandBar = null;
			CommandBar projectNodeCommandBar = null;
			CommandBar popupCommandBar = null;
			//buttons
			CommandBarButton visualInstallerMenuItemManual = null;
			CommandBarButton visualInstallerMenuItemWebsite = null;
			CommandBarButton visualInstallerMenuItemTipOfTheDay = null;
			CommandBarButton visualInstallerMenuItemReportBug = null;
			CommandBarButton visualInstallerMenuItemSettings = null;
			CommandBarButton visualInstallerMenuItemAbout = null;
			CommandBarButton visualInstallerMenuToolbarConfigureNSIS = null;
			CommandBarButton visualInstallerMenuToolbarWizardNSIS = null;
			CommandBarButton visualInstallerMenuToolbarBitmapCutterNSIS = null;
			CommandBarButton visualInstallerMenuToolbarUserManualNSIS = null;
			CommandBarButton visualInstallerMenuToolbarWebsiteNSIS = null;
			CommandBarButton visualInstallerMenuToolbarAboutNSIS = null;
			CommandBarButton visualInstallerMenuToolbarConfigureInnoSetup = null;
			CommandBarButton visualInstallerMenuToolbarWizardInnoSetup = null;
			CommandBarButton visualInstallerMenuToolbarBitmapCutterInnoSetup = null;
			CommandBarButton visualInstallerMenuToolbarUserManualInnoSetup = null;
			CommandBarButton visualInstallerMenuToolbarWebsiteInnoSetup = null;
			CommandBarButton visualInstallerMenuToolbarAboutInnoSetup = null;
			CommandBarButton visualInstallerMenuItemConfigureNSIS = null;
			CommandBarButton visualInstallerMenuItemWizardNSIS = null;
			CommandBarButton visualInstallerMenuItemBitmapCutterNSIS = null;
			CommandBarButton visualInstallerMenuItemUserManualNSIS = null;
			CommandBarButton visualInstallerMenuItemWebsiteNSIS = null;
			CommandBarButton visualInstallerMenuItemAboutNSIS = null;
			CommandBarButton visualInstallerMenuItemConfigureInnoSetup = null;
			CommandBarButton visualInstallerMenuItemWizardInnoSetup = null;
			CommandBarButton visualInstallerMenuItemBitmapCutterInnoSetup = null;
			CommandBarButton visualInstallerMenuItemUserManualInnoSetup = null;
			CommandBarButton visualInstallerMenuItemWebsiteInnoSetup = null;
			CommandBarButton visualInstallerMenuItemAboutInnoSetup = null;
			CommandBarButton visualInstallerMenuItemConvertVdProjectInnoSetup = null;
			CommandBarButton visualInstallerMenuItemConvertVdProjectNSIS = null;
			CommandBarButton visualInstallerMenuItemMessageBoxTemplate = null;
			CommandBarButton visualInstallerMenuItemCreateProjectFromScript = null;
			//other
			CommandBars commandBars = null;
			CommandBarControl parentControl;
			// position receives the main-menu index at which the add-in popup is inserted.
			int position = 0;
			//body
			object[] contextGUIDS = new object[] { };
			// One outer try covers the whole build. The first exception not caught by an inner try
			// stops all later steps and is traced. Bars and commands created before that point
			// stay in place.
			try
			{
				try
				{
					// Each command is looked up by its full name first. Commands.Item throws when
					// the name is not registered, and the empty catch turns that into null, which
					// triggers AddNamedCommand. A later load therefore reuses the existing command
					// instead of registering the name twice. The true argument tells the host that
					// the number after it refers to its built-in button images.
					commandManual = mApplicationObject.Commands.Item(mAddinInstance.ProgID + "." + coManualCommandNameVI, -1);
				}
				catch { }
				if (commandManual == null)
				{
					commandManual = mApplicationObject.Commands.AddNamedCommand(mAddinInstance,
																				coManualCommandNameVI,
																				coManualCommandCaptionVI,
																				coManualCommandTooltipVI,
																				true, 353, ref contextGUIDS,
																				(int)vsCommandStatus.vsCommandStatusSupported |
																				(int)vsCommandStatus.vsCommandStatusEnabled);
				}
				try
				{
					commandWebsite = mApplicationObject.Commands.Item(mAddinInstance.ProgID + "." + coWebsiteCommandNameVI, -1);
				}
				catch { }
				if (commandWebsite == null)
				{
					commandWebsite = mApplicationObject.Commands.AddNamedCommand(mAddinInstance,
																				coWebsiteCommandNameVI,
																				coWebsiteCommandCaptionVI,
																				coWebsiteCommandTooltipVI,
																				true, 1016, ref contextGUIDS,
																				(int)vsCommandStatus.vsCommandStatusSupported |
																				(int)vsCommandStatus.vsCommandStatusEnabled);
				}
				try
				{
					commandTipOfTheDay = mApplicationObject.Commands.Item(mAddinInstance.ProgID + "." + coShowTipOfTheDayCommandNameVI, -1);
				}
				catch { }
				if (commandTipOfTheDay == null)
				{
					commandTipOfTheDay = mApplicationObject.Commands.AddNamedCommand(mAddinInstance,
																				coShowTipOfTheDayCommandNameVI,
																				coShowTipOfTheDayCommandCaptionVI,
																				coShowTipOfTheDayCommandTooltipVI,
																				true, 343, ref contextGUIDS,
																				(int)vsCommandStatus.vsCommandStatusSupported |
																				(int)vsCommandStatus.vsCommandStatusEnabled);
				}
				try
				{
					commandReportBug = mApplicationObject.Commands.Item(mAddinInstance.ProgID + "." + coReportBugCommandNameVI, -1);
				}
				catch { }
				if (commandReportBug == null)
				{
					commandReportBug = mApplicationObject.Commands.AddNamedCommand(mAddinInstance,
																				coReportBugCommandNameVI,
																				coReportBugCommandCaptionVI,
																				coReportBugCommandTooltipVI,
																				true, 52, ref contextGUIDS,
																				(int)vsCommandStatus.vsCommandStatusSupported |
																				(int)vsCommandStatus.vsCommandStatusEnabled);
				}
				try
				{
					commandSettings = mApplicationObject.Commands.Item(mAddinInstance.ProgID + "." + coSettingsCommandNameVI, -1);
				}
				catch { }
				if (commandSettings == null)
				{
					commandSettings = mApplicationObject.Commands.AddNamedCommand(mAddinInstance,
																				coSettingsCommandNameVI,
																				coSettingsCommandCaptionVI,
																				coSettingsCommandTooltipVI,
																				true, 548, ref contextGUIDS,
																				(int)vsCommandStatus.vsCommandStatusSupported |
																				(int)vsCommandStatus.vsCommandStatusEnabled);
				}
				try
				{
					commandAbout = mApplicationObject.Commands.Item(mAddinInstance.ProgID + "." + coAboutCommandNameVI, -1);
				}
				catch { }
				if (commandAbout == null)
				{
					commandAbout = mApplicationObject.Commands.AddNamedCommand(mAddinInstance,
																				coAboutCommandNameVI,
																				coAboutCommandCaptionVI,
																				coAboutCommandTooltipVI,
																				true, 487, ref contextGUIDS,
																				(int)vsCommandStatus.vsCommandStatusSupported |
																				(int)vsCommandStatus.vsCommandStatusEnabled);
				}
				//NSIS
				try
				{
					// The NSIS commands are registered even when the NSIS GiW is absent.
					// QueryStatus hides them later instead.
					commandConfigureNSIS = mApplicationObject.Commands.Item(mAddinInstance.ProgID + "." + coConfigureCommandNameNSIS, -1);
				}
				catch { }
				if (commandConfigureNSIS == null)
				{
					commandConfigureNSIS = mApplicationObject.Commands.AddNamedCommand(mAddinInstance,
																				coConfigureCommandNameNSIS,
																				coConfigureCommandCaptionNSIS,
																				coConfigureCommandTooltipNSIS,
																				true, 548, ref contextGUIDS,
																				(int)vsCommandStatus.vsCommandStatusSupported |
																				(int)vsCommandStatus.vsCommandStatusEnabled);
				}
				try
				{
					commandWizardNSIS = mApplicationObject.Commands.Item(mAddinInstance.ProgID + "." + coWizardCommandNameNSIS, -1);
				}
				catch { }
				if (commandWizardNSIS == null)
				{
					commandWizardNSIS = mApplicationObject.Commands.AddNamedCommand(mAddinInstance,
																				coWizardCommandNameNSIS,
																				coWizardCommandCaptionNSIS,
																				coWizardCommandTooltipNSIS,
																				true, 625, ref contextGUIDS,
																				(int)vsCommandStatus.vsCommandStatusSupported |
																				(int)vsCommandStatus.vsCommandStatusEnabled);
				}
				try
				{
					commandBitmapCutterNSIS = mApplicationObject.Commands.Item(mAddinInstance.ProgID + "." + coBitmapCutterCommandNameNSIS, -1);
				}
				catch { }
				if (commandBitmapCutterNSIS == null)
				{
					commandBitmapCutterNSIS = mApplicationObject.Commands.AddNamedCommand(mAddinInstance,
																				coBitmapCutterCommandNameNSIS,
																				coBitmapCutterCommandCaptionNSIS,
																				coBitmapCutterCommandTooltipNSIS,
																				true, 156, ref contextGUIDS,
																				(int)vsCommandStatus.vsCommandStatusSupported |
																				(int)vsCommandStatus.vsCommandStatusEnabled);
				}
				try
				{
					commandUserManualNSIS = mApplicationObject.Commands.Item(mAddinInstance.ProgID + "." + coUserManualCommandNameNSIS, -1);
				}
				catch { }
				if (commandUserManualNSIS == null)
				{
					commandUserManualNSIS = mApplicationObject.Commands.AddNamedCommand(mAddinInstance,
																				coUserManualCommandNameNSIS,
																				coUserManualCommandCaptionNSIS,
																				coUserManualCommandTooltipNSIS,
																				true, 278, ref contextGUIDS,
																				(int)vsCommandStatus.vsCommandStatusSupported |
																				(int)vsCommandStatus.vsCommandStatusEnabled);
				}
				try
				{
					commandWebsiteNSIS = mApplicationObject.Commands.Item(mAddinInstance.ProgID + "." + coWebsiteCommandNameNSIS, -1);
				}
				catch { }
				if (commandWebsiteNSIS == null)
				{
					commandWebsiteNSIS = mApplicationObject.Commands.AddNamedCommand(mAddinInstance,
																				coWebsiteCommandNameNSIS,
																				coWebsiteCommandCaptionNSIS,
																				coWebsiteCommandTooltipNSIS,
																				true, 1016, ref contextGUIDS,
																				(int)vsCommandStatus.vsCommandStatusSupported |
																				(int)vsCommandStatus.vsCommandStatusEnabled);
				}
				try
				{
					commandAboutNSIS = mApplicationObject.Commands.Item(mAddinInstance.ProgID + "." + coAboutCommandNameNSIS, -1);
				}
				catch { }
				if (commandAboutNSIS == null)
				{
					commandAboutNSIS = mApplicationObject.Commands.AddNamedCommand(mAddinInstance,
																				coAboutCommandNameNSIS,
																				coAboutCommandCaptionNSIS,
																				coAboutCommandTooltipNSIS,
																				true, 610, ref contextGUIDS,
																				(int)vsCommandStatus.vsCommandStatusSupported |
																				(int)vsCommandStatus.vsCommandStatusEnabled);
				}
				//Inno Setup
				try
				{
					// The Inno Setup commands use the same pattern and the same image numbers as
					// their NSIS counterparts.
					commandConfigureInnoSetup = mApplicationObject.Commands.Item(mAddinInstance.ProgID + "." + coConfigureCommandNameInnoSetup, -1);
				}
				catch { }
				if (commandConfigureInnoSetup == null)
				{
					commandConfigureInnoSetup = mApplicationObject.Commands.AddNamedCommand(mAddinInstance,
																				coConfigureCommandNameInnoSetup,
																				coConfigureCommandCaptionInnoSetup,
																				coConfigureCommandTooltipInnoSetup,
																				true, 548, ref contextGUIDS,
																				(int)vsCommandStatus.vsCommandStatusSupported |
																				(int)vsCommandStatus.vsCommandStatusEnabled);
				}
				try
				{
					commandWizardInnoSetup = mApplicationObject.Commands.Item(mAddinInstance.ProgID + "." + coWizardCommandNameInnoSetup, -1);
				}
				catch { }
				if (commandWizardInnoSetup == null)
				{
					commandWizardInnoSetup = mApplicationObject.Commands.AddNamedCommand(mAddinInstance,
																				coWizardCommandNameInnoSetup,
																				coWizardCommandCaptionInnoSetup,
																				coWizardCommandTooltipInnoSetup,
																				true, 625, ref contextGUIDS,
																				(int)vsCommandStatus.vsCommandStatusSupported |
																				(int)vsCommandStatus.vsCommandStatusEnabled);
				}
				try
				{
					commandBitmapCutterInnoSetup = mApplicationObject.Commands.Item(mAddinInstance.ProgID + "." + coBitmapCutterCommandNameInnoSetup, -1);
				}
				catch { }
				if (commandBitmapCutterInnoSetup == null)
				{
					commandBitmapCutterInnoSetup = mApplicationObject.Commands.AddNamedCommand(mAddinInstance,
																				coBitmapCutterCommandNameInnoSetup,
																				coBitmapCutterCommandCaptionInnoSetup,
																				coBitmapCutterCommandTooltipInnoSetup,
																				true, 156, ref contextGUIDS,
																				(int)vsCommandStatus.vsCommandStatusSupported |
																				(int)vsCommandStatus.vsCommandStatusEnabled);
				}
				try
				{
					commandUserManualInnoSetup = mApplicationObject.Commands.Item(mAddinInstance.ProgID + "." + coUserManualCommandNameInnoSetup, -1);
				}
				catch { }
				if (commandUserManualInnoSetup == null)
				{
					commandUserManualInnoSetup = mApplicationObject.Commands.AddNamedCommand(mAddinInstance,
																				coUserManualCommandNameInnoSetup,
																				coUserManualCommandCaptionInnoSetup,
																				coUserManualCommandTooltipInnoSetup,
																				true, 278, ref contextGUIDS,
																				(int)vsCommandStatus.vsCommandStatusSupported |
																				(int)vsCommandStatus.vsCommandStatusEnabled);
				}
				try
				{
					commandWebsiteInnoSetup = mApplicationObject.Commands.Item(mAddinInstance.ProgID + "." + coWebsiteCommandNameInnoSetup, -1);
				}
				catch { }
				if (commandWebsiteInnoSetup == null)
				{
					commandWebsiteInnoSetup = mApplicationObject.Commands.AddNamedCommand(mAddinInstance,
																				coWebsiteCommandNameInnoSetup,
																				coWebsiteCommandCaptionInnoSetup,
																				coWebsiteCommandTooltipInnoSetup,
																				true, 1016, ref contextGUIDS,
																				(int)vsCommandStatus.vsCommandStatusSupported |
																				(int)vsCommandStatus.vsCommandStatusEnabled);
				}
				try
				{
					commandAboutInnoSetup = mApplicationObject.Commands.Item(mAddinInstance.ProgID + "." + coAboutCommandNameInnoSetup, -1);
				}
				catch { }
				if (commandAboutInnoSetup == null)
				{
					commandAboutInnoSetup = mApplicationObject.Commands.AddNamedCommand(mAddinInstance,
																				coAboutCommandNameInnoSetup,
																				coAboutCommandCaptionInnoSetup,
																				coAboutCommandTooltipInnoSetup,
																				true, 610, ref contextGUIDS,
																				(int)vsCommandStatus.vsCommandStatusSupported |
																				(int)vsCommandStatus.vsCommandStatusEnabled);
				}
				//ConvertVdProject
				try
				{
					// Both Convert commands share one image number and are attached to the project
					// context bars further down.
					commandConvertVdprojectInnoSetup = mApplicationObject.Commands.Item(mAddinInstance.ProgID + "." + coConvertVdprojectCommandNameInnoSetup, -1);
				}
				catch { }
				if (commandConvertVdprojectInnoSetup == null)
				{
					commandConvertVdprojectInnoSetup = mApplicationObject.Commands.AddNamedCommand(mAddinInstance,
																				coConvertVdprojectCommandNameInnoSetup,
																				coConvertVdprojectCommandCaptionInnoSetup,
																				coConvertVdprojectCommandTooltipInnoSetup,
																				true, 526, ref contextGUIDS,
																				(int)vsCommandStatus.vsCommandStatusSupported |
																				(int)vsCommandStatus.vsCommandStatusEnabled);
				}
				try
				{
					commandConvertVdprojectNSIS = mApplicationObject.Commands.Item(mAddinInstance.ProgID + "." + coConvertVdprojectCommandNameNSIS, -1);
				}
				catch { }
				if (commandConvertVdprojectNSIS == null)
				{
					commandConvertVdprojectNSIS = mApplicationObject.Commands.AddNamedCommand(mAddinInstance,
																				coConvertVdprojectCommandNameNSIS,
																				coConvertVdprojectCommandCaptionNSIS,
																				coConvertVdprojectCommandTooltipNSIS,
																				true, 526, ref contextGUIDS,
																				(int)vsCommandStatus.vsCommandStatusSupported |
																				(int)vsCommandStatus.vsCommandStatusEnabled);
				}
				//MessageBoxTemplate
				try
				{
					// The MessageBox designer command goes on the editor context bar further down.
					commandMessageBoxTemplate = mApplicationObject.Commands.Item(mAddinInstance.ProgID + "." + coMessageBoxTemplateCommandName, -1);
				}
				catch { }
				if (commandMessageBoxTemplate == null)
				{
					commandMessageBoxTemplate = mApplicationObject.Commands.AddNamedCommand(mAddinInstance,
																				coMessageBoxTemplateCommandName,
																				coMessageBoxTemplateCommandCaption,
																				coMessageBoxTemplateCommandTooltip,
																				true, 162, ref contextGUIDS,
																				(int)vsCommandStatus.vsCommandStatusSupported |
																				(int)vsCommandStatus.vsCommandStatusEnabled);
				}
				//CreateProjectFromScript
				try
				{
					// The New Project from Script command goes on the Solution context bar at the
					// end.
					commandCreateProjectFromScript = mApplicationObject.Commands.Item(mAddinInstance.ProgID + "." + coCreateProjectFromScriptCommandName, -1);
				}
				catch { }
				if (commandCreateProjectFromScript == null)
				{
					commandCreateProjectFromScript = mApplicationObject.Commands.AddNamedCommand(mAddinInstance,
																				coCreateProjectFromScriptCommandName,
																				coCreateProjectFromScriptCommandCaption,
																				coCreateProjectFromScriptCommandTooltip,
																				true, 159, ref contextGUIDS,
																				(int)vsCommandStatus.vsCommandStatusSupported |
																				(int)vsCommandStatus.vsCommandStatusEnabled);
				}
				//create toolbars
				commandBars = (CommandBars)mApplicationObject.CommandBars;
				//find command bars
				try
				{
					// Each host bar is fetched in its own try, so a missing one only leaves its
					// local variable null and the build continues. A null bar used later, other
					// than projectNodeCommandBar, throws into the outer catch and ends the build
					// at that step.
					menuCommandBar = commandBars[coMenuBarNameVS];
				}
				catch (Exception ex)
				{
					Trace.WriteLine("[VisualInstaller] mMenuCommandBar: " + ex.Message);
				}
				try
				{
					// Tools is searched inside the main menu bar rather than in the global
					// collection. Its Parent control supplies the index that places the add-in
					// popup.
					toolsCommandBar = ConnectUtilities.GetCommandBarByName(ref menuCommandBar, coToolsCommandBarNameVS);
				}
				catch (Exception ex)
				{
					Trace.WriteLine("[VisualInstaller] mToolsCommandBar: " + ex.Message);
				}
				try
				{
					codeWindowCommandBar = commandBars[coCodeWindowCommandBarNameVS];
				}
				catch (Exception ex)
				{
					Trace.WriteLine("[VisualInstaller] mCodeCommandBar: " + ex.Message);
				}
				try
				{
					projectCommandBar = commandBars[coProjectCommandBarNameVS];
				}
				catch (Exception ex)
				{
					Trace.WriteLine("[VisualInstaller] mProjectCommandBar: " + ex.Message);
				}
				try
				{
					solutionCommandBar = commandBars[coSolutionCommandBarNameVS];
				}
				catch (Exception ex)
				{
					Trace.WriteLine("[VisualInstaller] mSolutionCommandBar: " + ex.Message);
				}
				try
				{
					unloadedProjectCommandBar = commandBars[coUnloadedProjCommandBarNameVS];
				}
				catch (Exception ex)
				{
					Trace.WriteLine("[VisualInstaller] mUnloadedProjectCommandBar: " + ex.Message);
				}
				try
				{
					projectNodeCommandBar = commandBars[coProjectNodeCommandBarNameVS];
				}
				catch (Exception ex)
				{
					Trace.WriteLine("[VisualInstaller] mProjectNodeCommandBar: " + ex.Message);
				}

				//NSIS
				//toolbar
				mCommandToolbarNSIS = commandBars.Add(coNSISToolbarName,
													  MsoBarPosition.msoBarTop,
													  Type.Missing,
													  true);
				//create buttons
				visualInstallerMenuToolbarConfigureNSIS = (CommandBarButton)commandConfigureNSIS.AddControl(mCommandToolbarNSIS, mCommandToolbarNSIS.Controls.Count + 1);
				// The NSIS toolbar was added at the top as a temporary bar, so it is rebuilt on
				// every load. Each button goes to Controls.Count + 1, which appends it: the first
				// lands at 1, the next at 2, up to 6 for the six commands. Each button gets a
				// caption and is then switched to icon-only style.
				visualInstallerMenuToolbarConfigureNSIS.Caption = coConfigureCommandCaptionNSIS;
				visualInstallerMenuToolbarConfigureNSIS.Style = MsoButtonStyle.msoButtonIcon;
				visualInstallerMenuToolbarWizardNSIS = (CommandBarButton)commandWizardNSIS.AddControl(mCommandToolbarNSIS, mCommandToolbarNSIS.Controls.Count + 1);
				visualInstallerMenuToolbarWizardNSIS.Caption = coWizardCommandCaptionNSIS;
				visualInstallerMenuToolbarWizardNSIS.Style = MsoButtonStyle.msoButtonIcon;
				visualInstallerMenuToolbarBitmapCutterNSIS = (CommandBarButton)commandBitmapCutterNSIS.AddControl(mCommandToolbarNSIS, mCommandToolbarNSIS.Controls.Count + 1);
				visualInstallerMenuToolbarBitmapCutterNSIS.Caption = coBitmapCutterCommandCaptionNSIS;
				visualInstallerMenuToolbarBitmapCutterNSIS.Style = MsoButtonStyle.msoButtonIcon;
				visualInstallerMenuToolbarUserManualNSIS = (CommandBarButton)commandUserManualNSIS.AddControl(mCommandToolbarNSIS, mCommandToolbarNSIS.Controls.Count + 1);
				visualInstallerMenuToolbarUserManualNSIS.Caption = coUserManualCommandCaptionNSIS;
				visualInstallerMenuToolbarUserManualNSIS.Style = MsoButtonStyle.msoButtonIcon;
				visualInstallerMenuToolbarWebsiteNSIS = (CommandBarButton)commandWebsiteNSIS.AddControl(mCommandToolbarNSIS, mCommandToolbarNSIS.Controls.Count + 1);
				visualInstallerMenuToolbarWebsiteNSIS.Caption = coWebsiteCommandCaptionNSIS;
				visualInstallerMenuToolbarWebsiteNSIS.Style = MsoButtonStyle.msoButtonIcon;
				visualInstallerMenuToolbarAboutNSIS = (CommandBarButton)commandAboutNSIS.AddControl(mCommandToolbarNSIS, mCommandToolbarNSIS.Controls.Count + 1);
				visualInstallerMenuToolbarAboutNSIS.Caption = coAboutCommandCaptionNSIS;
				visualInstallerMenuToolbarAboutNSIS.Style = MsoButtonStyle.msoButtonIcon;
				//show toolbar
				ConnectUtilities.LoadCommandBarSettings(ref mCommandToolbarNSIS);
				// This must come after LoadCommandBarSettings; done earlier, the restored settings
				// could show the bar again without the NSIS GiW.
				if (mIsGIWforNSISPresent == false)
					mCommandToolbarNSIS.Visible = mIsGIWforNSISPresent;

				//Inno Setup
				//toolbar
				mCommandToolbarInnoSetup = commandBars.Add(coInnoSetupToolbarName,
														   MsoBarPosition.msoBarTop,
														   Type.Missing,
														   true);
				//create buttons
				visualInstallerMenuToolbarConfigureInnoSetup = (CommandBarButton)commandConfigureInnoSetup.AddControl(mCommandToolbarInnoSetup, mCommandToolbarInnoSetup.Controls.Count + 1);
				// The Inno Setup toolbar gets the same six buttons, appended in the same order and
				// with the same style.
				visualInstallerMenuToolbarConfigureInnoSetup.Caption = coConfigureCommandCaptionInnoSetup;
				visualInstallerMenuToolbarConfigureInnoSetup.Style = MsoButtonStyle.msoButtonIcon;
				visualInstallerMenuToolbarWizardInnoSetup = (CommandBarButton)commandWizardInnoSetup.AddControl(mCommandToolbarInnoSetup, mCommandToolbarInnoSetup.Controls.Count + 1);
				visualInstallerMenuToolbarWizardInnoSetup.Caption = coWizardCommandCaptionInnoSetup;
				visualInstallerMenuToolbarWizardInnoSetup.Style = MsoButtonStyle.msoButtonIcon;
				visualInstallerMenuToolbarBitmapCutterInnoSetup = (CommandBarButton)commandBitmapCutterInnoSetup.AddControl(mCommandToolbarInnoSetup, mCommandToolbarInnoSetup.Controls.Count + 1);
				visualInstallerMenuToolbarBitmapCutterInnoSetup.Caption = coBitmapCutterCommandCaptionInnoSetup;
				visualInstallerMenuToolbarBitmapCutterInnoSetup.Style = MsoButtonStyle.msoButtonIcon;
				visualInstallerMenuToolbarUserManualInnoSetup = (CommandBarButton)commandUserManualInnoSetup.AddControl(mCommandToolbarInnoSetup, mCommandToolbarInnoSetup.Controls.Count + 1);
				visualInstallerMenuToolbarUserManualInnoSetup.Caption = coUserManualCommandCaptionInnoSetup;
				visualInstallerMenuToolbarUserManualInnoSetup.Style = MsoButtonStyle.msoButtonIcon;
				visualInstallerMenuToolbarWebsiteInnoSetup = (CommandBarButton)commandWebsiteInnoSetup.AddControl(mCommandToolbarInnoSetup, mCommandToolbarInnoSetup.Controls.Count + 1);
				visualInstallerMenuToolbarWebsiteInnoSetup.Caption = coWebsiteCommandCaptionInnoSetup;
				visualInstallerMenuToolbarWebsiteInnoSetup.Style = MsoButtonStyle.msoButtonIcon;
				visualInstallerMenuToolbarAboutInnoSetup = (CommandBarButton)commandAboutInnoSetup.AddControl(mCommandToolbarInnoSetup, mCommandToolbarInnoSetup.Controls.Count + 1);
				visualInstallerMenuToolbarAboutInnoSetup.Caption = coAboutCommandCaptionInnoSetup;
				visualInstallerMenuToolbarAboutInnoSetup.Style = MsoButtonStyle.msoButtonIcon;
				//show toolbar
				ConnectUtilities.LoadCommandBarSettings(ref mCommandToolbarInnoSetup);
				// Hides the toolbar when GiW for Inno Setup is absent. Otherwise the visibility
				// restored from settings stands.
				if (mIsGIWforInnoSetupPresent == false)
					mCommandToolbarInnoSetup.Visible = mIsGIWforInnoSetupPresent;
				//create menu
				parentControl = (CommandBarControl)toolsCommandBar.Parent;
				//position right after the Tools menu
				position = parentControl.Index + 1;
				//Inserts Visual Installer's VisualInstallerMenu item into the main menu at found position
				mVisualInstallerMenu = (CommandBarPopup)menuCommandBar.Controls.Add(MsoControlType.msoControlPopup, Type.Missing, Type.Missing, position, true);
				// The popup was inserted right after Tools as a temporary control. For example,
				// Tools at Index 6 gives position 7. Naming its CommandBar provides the third
				// lookup key used below, after the two caption forms.
				mVisualInstallerMenu.CommandBar.Name = coVisualInstallerMenuName;
				mVisualInstallerMenu.Caption = coVisualInstallerMenuCaption;
				//VI
				visualInstallerMenuItemManual = (CommandBarButton)commandManual.AddControl(mVisualInstallerMenu.CommandBar, mVisualInstallerMenu.Controls.Count + 1);
				// Six general items are appended in this order: Manual, Website, Tip of the Day,
				// Report Bug, Settings, About. Each goes to Controls.Count + 1 of the popup.
				visualInstallerMenuItemManual.Caption = coManualCommandCaptionVI;
				visualInstallerMenuItemWebsite = (CommandBarButton)commandWebsite.AddControl(mVisualInstallerMenu.CommandBar, mVisualInstallerMenu.Controls.Count + 1);
				visualInstallerMenuItemWebsite.Caption = coWebsiteCommandCaptionVI;
				visualInstallerMenuItemTipOfTheDay = (CommandBarButton)commandTipOfTheDay.AddControl(mVisualInstallerMenu.CommandBar, mVisualInstallerMenu.Controls.Count + 1);
				visualInstallerMenuItemTipOfTheDay.Caption = coShowTipOfTheDayCommandCaptionVI;
				visualInstallerMenuItemReportBug = (CommandBarButton)commandReportBug.AddControl(mVisualInstallerMenu.CommandBar, mVisualInstallerMenu.Controls.Count + 1);
				visualInstallerMenuItemReportBug.Caption = coReportBugCommandCaptionVI;
				visualInstallerMenuItemSettings = (CommandBarButton)commandSettings.AddControl(mVisualInstallerMenu.CommandBar, mVisualInstallerMenu.Controls.Count + 1);
				visualInstallerMenuItemSettings.Caption = coSettingsCommandCaptionVI;
				visualInstallerMenuItemAbout = (CommandBarButton)commandAbout.AddControl(mVisualInstallerMenu.CommandBar, mVisualInstallerMenu.Controls.Count + 1);
				visualInstallerMenuItemAbout.Caption = coAboutCommandCaptionVI;
				// Show the menu
				mVisualInstallerMenu.Visible = true;

				//create submenus if their plugins are ok
				//NSIS
				popupCommandBar = ConnectUtilities.GetCommandBarByName(ref menuCommandBar, coVisualInstallerMenuCaption);
				// The popup's own bar is found again through the menu bar. The caption with "&&"
				// is tried first, then the single-"&" form, then the bar name. If all three give
				// null, the Controls access below throws and no submenu is built.
				if (popupCommandBar == null)
					popupCommandBar = ConnectUtilities.GetCommandBarByName(ref menuCommandBar, coVisualInstallerMenuCaptionAA);
				if (popupCommandBar == null)
					popupCommandBar = ConnectUtilities.GetCommandBarByName(ref menuCommandBar, coVisualInstallerMenuName);
				//VS - Inserts Visual Installer's submenu item at the end
				mVisualInstallerMenuSubMenuNSIS = (CommandBarPopup)popupCommandBar.Controls.Add(MsoControlType.msoControlPopup, Type.Missing, Type.Missing, popupCommandBar.Controls.Count + 1, true);
				// Appended after the six general items, so the NSIS submenu sits seventh and the
				// Inno Setup submenu, added next, sits eighth.
				mVisualInstallerMenuSubMenuNSIS.CommandBar.Name = coNSISCommandBarName;
				mVisualInstallerMenuSubMenuNSIS.Caption = coNSISCommandBarCaption;
				// Enabled is set here and again after Visible, so the submenu stays greyed out
				// without the NSIS GiW while its commands remain registered.
				mVisualInstallerMenuSubMenuNSIS.Enabled = mIsGIWforNSISPresent;
				//add push buttons
				visualInstallerMenuItemConfigureNSIS = (CommandBarButton)commandConfigureNSIS.AddControl(mVisualInstallerMenuSubMenuNSIS.CommandBar, mVisualInstallerMenuSubMenuNSIS.Controls.Count + 1);
				visualInstallerMenuItemConfigureNSIS.Caption = coConfigureCommandCaptionNSIS;
				visualInstallerMenuItemWizardNSIS = (CommandBarButton)commandWizardNSIS.AddControl(mVisualInstallerMenuSubMenuNSIS.CommandBar, mVisualInstallerMenuSubMenuNSIS.Controls.Count + 1);
				visualInstallerMenuItemWizardNSIS.Caption = coWizardCommandCaptionNSIS;
				visualInstallerMenuItemBitmapCutterNSIS = (CommandBarButton)commandBitmapCutterNSIS.AddControl(mVisualInstallerMenuSubMenuNSIS.CommandBar, mVisualInstallerMenuSubMenuNSIS.Controls.Count + 1);
				visualInstallerMenuItemBitmapCutterNSIS.Caption = coBitmapCutterCommandCaptionNSIS;
				visualInstallerMenuItemUserManualNSIS = (CommandBarButton)commandUserManualNSIS.AddControl(mVisualInstallerMenuSubMenuNSIS.CommandBar, mVisualInstallerMenuSubMenuNSIS.Controls.Count + 1);
				visualInstallerMenuItemUserManualNSIS.Caption = coUserManualCommandCaptionNSIS;
				visualInstallerMenuItemWebsiteNSIS = (CommandBarButton)commandWebsiteNSIS.AddControl(mVisualInstallerMenuSubMenuNSIS.CommandBar, mVisualInstallerMenuSubMenuNSIS.Controls.Count + 1);
				visualInstallerMenuItemWebsiteNSIS.Caption = coWebsiteCommandCaptionNSIS;
				visualInstallerMenuItemAboutNSIS = (CommandBarButton)commandAboutNSIS.AddControl(mVisualInstallerMenuSubMenuNSIS.CommandBar, mVisualInstallerMenuSubMenuNSIS.Controls.Count + 1);
				visualInstallerMenuItemAboutNSIS.Caption = coAboutCommandCaptionNSIS;
				// Show the menu
				mVisualInstallerMenuSubMenuNSIS.Visible = true;
				//disable if GIW scripting language is not installed
				mVisualInstallerMenuSubMenuNSIS.Enabled = mIsGIWforNSISPresent;

				//Inno Setup
				popupCommandBar = ConnectUtilities.GetCommandBarByName(ref menuCommandBar, coVisualInstallerMenuCaption);
				// The lookup is repeated for the Inno Setup submenu, with the same three keys in
				// the same order.
				if (popupCommandBar == null)
					popupCommandBar = ConnectUtilities.GetCommandBarByName(ref menuCommandBar, coVisualInstallerMenuCaptionAA);
				if (popupCommandBar == null)
					popupCommandBar = ConnectUtilities.GetCommandBarByName(ref menuCommandBar, coVisualInstallerMenuName);
				//VS - Inserts Visual Installer's submenu item at the end
				mVisualInstallerMenuSubMenuInnoSetup = (CommandBarPopup)popupCommandBar.Controls.Add(MsoControlType.msoControlPopup, Type.Missing, Type.Missing, popupCommandBar.Controls.Count + 1, true);
				mVisualInstallerMenuSubMenuInnoSetup.CommandBar.Name = coInnoSetupCommandBarName;
				mVisualInstallerMenuSubMenuInnoSetup.Caption = coInnoSetupCommandBarCaption;
				// Greyed out when the Inno Setup GiW is absent. The Enabled value is set again
				// after Visible below.
				mVisualInstallerMenuSubMenuInnoSetup.Enabled = mIsGIWforInnoSetupPresent;
				//add push buttons
				visualInstallerMenuItemConfigureInnoSetup = (CommandBarButton)commandConfigureInnoSetup.AddControl(mVisualInstallerMenuSubMenuInnoSetup.CommandBar, mVisualInstallerMenuSubMenuInnoSetup.Controls.Count + 1);
				visualInstallerMenuItemConfigureInnoSetup.Caption = coConfigureCommandCaptionInnoSetup;
				visualInstallerMenuItemWizardInnoSetup = (CommandBarButton)commandWizardInnoSetup.AddControl(mVisualInstallerMenuSubMenuInnoSetup.CommandBar, mVisualInstallerMenuSubMenuInnoSetup.Controls.Count + 1);
				visualInstallerMenuItemWizardInnoSetup.Caption = coWizardCommandCaptionInnoSetup;
				visualInstallerMenuItemBitmapCutterInnoSetup = (CommandBarButton)commandBitmapCutterInnoSetup.AddControl(mVisualInstallerMenuSubMenuInnoSetup.CommandBar, mVisualInstallerMenuSubMenuInnoSetup.Controls.Count + 1);
				visualInstallerMenuItemBitmapCutterInnoSetup.Caption = coBitmapCutterCommandCaptionInnoSetup;
				visualInstallerMenuItemUserManualInnoSetup = (CommandBarButton)commandUserManualInnoSetup.AddControl(mVisualInstallerMenuSubMenuInnoSetup.CommandBar, mVisualInstallerMenuSubMenuInnoSetup.Controls.Count + 1);
				visualInstallerMenuItemUserManualInnoSetup.Caption = coUserManualCommandCaptionInnoSetup;
				visualInstallerMenuItemWebsiteInnoSetup = (CommandBarButton)commandWebsiteInnoSetup.AddControl(mVisualInstallerMenuSubMenuInnoSetup.CommandBar, mVisualInstallerMenuSubMenuInnoSetup.Controls.Count + 1);
				visualInstallerMenuItemWebsiteInnoSetup.Caption = coWebsiteCommandCaptionInnoSetup;
				visualInstallerMenuItemAboutInnoSetup = (CommandBarButton)commandAboutInnoSetup.AddControl(mVisualInstallerMenuSubMenuInnoSetup.CommandBar, mVisualInstallerMenuSubMenuInnoSetup.Controls.Count + 1);
				visualInstallerMenuItemAboutInnoSetup.Caption = coAboutCommandCaptionInnoSetup;
				// Show the menu
				mVisualInstallerMenuSubMenuInnoSetup.Visible = true;
				//disable if GIW scripting language is not installed
				mVisualInstallerMenuSubMenuInnoSetup.Enabled = mIsGIWforInnoSetupPresent;

				//add ConvertVdProject items
				//find Project Item aka "Convert Setup project into Inno Setup"
				CommandBarButton commandBarButton = ConnectUtilities.GetCommandBarButtonByCaption(ref projectCommandBar, coConvertVdprojectCommandCaptionInnoSetup);
				// The Convert entries are added to the Project, Stub Project and Project Node bars
				// only when no button with the same caption is already there, so repeated loads do
				// not stack duplicates. The local button variables are overwritten for each bar
				// and only their captions are set.
				if (commandBarButton == null)
				{
					visualInstallerMenuItemConvertVdProjectInnoSetup = (CommandBarButton)commandConvertVdprojectInnoSetup.AddControl(projectCommandBar, projectCommandBar.Controls.Count + 1);
					visualInstallerMenuItemConvertVdProjectInnoSetup.Caption = coConvertVdprojectCommandCaptionInnoSetup;
				}
				//find Project Item aka "Convert Setup project into NSIS"
				commandBarButton = ConnectUtilities.GetCommandBarButtonByCaption(ref projectCommandBar, coConvertVdprojectCommandCaptionNSIS);
				if (commandBarButton == null)
				{
					visualInstallerMenuItemConvertVdProjectNSIS = (CommandBarButton)commandConvertVdprojectNSIS.AddControl(projectCommandBar, projectCommandBar.Controls.Count + 1);
					visualInstallerMenuItemConvertVdProjectNSIS.Caption = coConvertVdprojectCommandCaptionNSIS;
				}
				//Customize Solution Explorer project node contextmenu
				//Project
				commandBarButton = ConnectUtilities.GetCommandBarButtonByCaption(ref unloadedProjectCommandBar, coConvertVdprojectCommandCaptionInnoSetup);
				// Same caption check on the unloaded-project bar. QueryStatus enables these
				// entries through its unmodeled-project branch.
				if (commandBarButton == null)
				{
					visualInstallerMenuItemConvertVdProjectInnoSetup = (CommandBarButton)commandConvertVdprojectInnoSetup.AddControl(unloadedProjectCommandBar, unloadedProjectCommandBar.Controls.Count + 1);
					visualInstallerMenuItemConvertVdProjectInnoSetup.Caption = coConvertVdprojectCommandCaptionInnoSetup;
				}

				commandBarButton = ConnectUtilities.GetCommandBarButtonByCaption(ref unloadedProjectCommandBar, coConvertVdprojectCommandCaptionNSIS);
				if (commandBarButton == null)
				{
					visualInstallerMenuItemConvertVdProjectNSIS = (CommandBarButton)commandConvertVdprojectNSIS.AddControl(unloadedProjectCommandBar, unloadedProjectCommandBar.Controls.Count + 1);
					visualInstallerMenuItemConvertVdProjectNSIS.Caption = coConvertVdprojectCommandCaptionNSIS;
				}
				// The only host bar tested for null: a missing Project Node bar skips just these
				// two entries instead of ending the build.
				if (projectNodeCommandBar != null)
				{
					commandBarButton = ConnectUtilities.GetCommandBarButtonByCaption(ref projectNodeCommandBar, coConvertVdprojectCommandCaptionInnoSetup);
					if (commandBarButton == null)
					{
						visualInstallerMenuItemConvertVdProjectInnoSetup = (CommandBarButton)commandConvertVdprojectInnoSetup.AddControl(projectNodeCommandBar, projectNodeCommandBar.Controls.Count + 1);
						visualInstallerMenuItemConvertVdProjectInnoSetup.Caption = coConvertVdprojectCommandCaptionInnoSetup;
					}

					commandBarButton = ConnectUtilities.GetCommandBarButtonByCaption(ref projectNodeCommandBar, coConvertVdprojectCommandCaptionNSIS);
					if (commandBarButton == null)
					{
						visualInstallerMenuItemConvertVdProjectNSIS = (CommandBarButton)commandConvertVdprojectNSIS.AddControl(projectNodeCommandBar, projectNodeCommandBar.Controls.Count + 1);
						visualInstallerMenuItemConvertVdProjectNSIS.Caption = coConvertVdprojectCommandCaptionNSIS;
					}
				}

				//add MessageBoxTemplate command
				commandBarButton = ConnectUtilities.GetCommandBarButtonByCaption(ref codeWindowCommandBar, coMessageBoxTemplateCommandCaption);
				// Added once to the editor context bar, using the same caption check to avoid
				// duplicates.
				if (commandBarButton == null)
				{
					visualInstallerMenuItemMessageBoxTemplate = (CommandBarButton)commandMessageBoxTemplate.AddControl(codeWindowCommandBar, codeWindowCommandBar.Controls.Count + 1);
					visualInstallerMenuItemMessageBoxTemplate.Caption = coMessageBoxTemplateCommandCaption;
				}

				//add CreateProjectFromScript command
				commandBarButton = ConnectUtilities.GetCommandBarButtonByCaption(ref solutionCommandBar, coCreateProjectFromScriptCommandCaption);
				// Added once to the Solution context bar, the last step of the build.
				if (commandBarButton == null)
				{
					visualInstallerMenuItemCreateProjectFromScript = (CommandBarButton)commandCreateProjectFromScript.AddControl(solutionCommandBar, solutionCommandBar.Controls.Count + 1);
					visualInstallerMenuItemCreateProjectFromScript.Caption = coCreateProjectFromScriptCommandCaption;
				}
			}
			catch (Exception ex)
			{
				// Only the exception message is traced, not the step that failed. Fields assigned
				// before the failure still hold their bars, so OnBeginShutdown and OnDisconnection
				// act on whatever was built.
				Trace.WriteLine("[VisualInstaller] CreateUserInterface(): " + ex.Message);
			}
		}
	}
}
