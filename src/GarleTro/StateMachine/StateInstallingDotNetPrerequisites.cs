/*
 * Defines the installer state for installing .NET prerequisites, which refuses to exit and moves
 * on only to post-installation. Any other requested state is reported and the machine falls back
 * to idle. A static check decides whether this state is needed: installation is required only when
 * IsdotNetSetup is true, and it is skipped when IsDotNetVersionStandsForPrerequisite is true
 * unless TestDotNet forces it.
 */
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using GarleTro.OWCommandLine;
using GarleTro.Enums;
using ObroLor;

namespace GarleTro.StateMachine
{
  public class StateInstallingDotNetPrerequisites : StateBase
  {
    #region member variables

    private static ILogger _logger = LogHelper.GetLogger( false );

    #endregion member variables

    #region constructor/destructor

    public StateInstallingDotNetPrerequisites( IInstallerStateMachineService stateMachineService )
      : base( stateMachineService )
    {
    }

    #endregion constructor/destructor

    #region properties

    public override string Name
    {
      get { return kStateName; }
    }

    #endregion properties

    #region handle state entered/exit

    /// <summary>
    /// Exit is blocked silently: the method returns false and sets queryUser to false, so the user
    /// is never asked.
    /// </summary>
    public override bool AllowExit( out bool queryUser )
    {
      queryUser = false;
      return false;
    }

    #endregion handle state entered/exit

    #region handle state changed

    public override StateBase HandleStateChanged( eInstallerState newState )
    {
      switch ( newState )
      {
        // States that can be reached from the prerequisites installation state
        case eInstallerState.PostInstallation:
          return new StatePostInstallation( _service );

        default:
          // Any target other than PostInstallation is reported first, then the machine resets to
          // idle instead of staying in this state.
          HandleUnknownState( newState );
          return new StateIdle( _service );
      }
    }

    #endregion handle state changed
    
    #region requries installation

    public static bool RequiresInstallation( IIxneviaInstaller installer, Options options )
    {
      if (!installer.IsdotNetSetup)
        return false;

      // TestDotNet overrides the version check, so installation still runs even when
      // IsDotNetVersionStandsForPrerequisite returns true.
      if (installer.IsDotNetVersionStandsForPrerequisite() && !options.TestDotNet)
        return false;

      return true;
    }

    #endregion requries installation

    #region static member variables

    public static readonly string kStateName = "installing_dot_net_prerequisites";

    #endregion static member variables
  }
}
