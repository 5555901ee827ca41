/*
 * Drives the dock's bound UI state: menu visibility, the left and control group panels, and alert
 * badges for faction applications, team applications and free gift notices. Start registers the
 * component as a binding source under its type name, creates the show and hide menu commands, and
 * opens the menu and both groups. Network sub-events only raise the alert flags. The click
 * handlers and ClearRedPoint are the only paths that lower them. Listeners are added in OnEnable
 * and removed in OnDisable with the same handler pairs.
 */
using ExitGames.Client.Photon;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Model;
using Hope.Common.Protocol;
using Peppermint.DataBinding;
using UnityEngine;

public class 视图_Dock : BindableMonoBehaviour
{
	/// <summary>
	/// Each subscription here has a matching removal in OnDisable, so repeated enable and disable
	/// cycles leave no extra handlers registered.
	/// </summary>
	private void OnEnable() {
		NetworkFactory.AddSubEventListener(SubEventCode.GangMemberApply, Alert_帮派成员申请列表);
		NetworkFactory.AddSubEventListener(SubEventCode.TeamMemberApply, Alert_新队员申请);
		NetworkFactory.AddSubEventListener(SubEventCode.FiliFreeGiftsNotification, On等级礼包提醒);
	}

	private void OnDisable() {
		NetworkFactory.RemoveSubEventListener(SubEventCode.GangMemberApply, Alert_帮派成员申请列表);
		NetworkFactory.RemoveSubEventListener(SubEventCode.TeamMemberApply, Alert_新队员申请);
		NetworkFactory.RemoveSubEventListener(SubEventCode.FiliFreeGiftsNotification, On等级礼包提醒);
	}

	/// <summary>
	/// Only raises the flag, and any number of notifications leave it true; ClearRedPoint is the
	/// only method here that lowers it.
	/// </summary>
	private void On等级礼包提醒(EventData response)
	{
		ShowFiliRedPoint = true;
	}

	private LocalGameSettings.PublishType _publishType;

	private bool _showFiliRedPoint;

	/// <summary>
	/// Read from the local game settings on every access rather than stored, so bindings are not
	/// notified when that setting changes.
	/// </summary>
	public LocalGameSettings.PublishType PublishType
	{
		get
		{
			return GameManager.LocalSettings.发布类型;
		}
	}

	private bool _showMenu;
	private ICommand _showMenuCommand;
	private ICommand _hideMenuCommand;
	private bool _factionAlert;
	private bool _newTeamMemberAlert;
	private bool _leftGroupOpen;
	private bool _controlGroupOpen;

	/// <summary>
	/// The source name is the runtime type name, so bindings must refer to "视图_Dock". Menu and both
	/// groups start open, while the alerts and red point start false from field defaults.
	/// </summary>
	protected void Start()
	{
		BindingHelper.AddSource(GetType().Name, this);
		ShowMenuCommand = new DelegateCommand(() => { OnShowMenu(); });
		HideMenuCommand = new DelegateCommand(() => { OnHideMenu(); });
		ShowMenu = true;
		LeftGroupOpen = true;
		ControlGroupOpen = true;
	}

	/// <summary>
	/// The flag stays true until FactionAlert_Onclick runs, no matter how many applications arrive
	/// in between.
	/// </summary>
	private void Alert_帮派成员申请列表(EventData response)
	{
		FactionAlert = true;
	}

	/// <summary>
	/// Like the faction alert, this only sets the flag; NewTeamMemberAlert_Onclick clears it.
	/// </summary>
	private void Alert_新队员申请(EventData response)
	{
		NewTeamMemberAlert = true;
	}

	public void FactionAlert_Onclick()
	{
		FactionAlert = false;
	}

	public void NewTeamMemberAlert_Onclick()
	{
		NewTeamMemberAlert = false;
	}

	private void OnHideMenu()
	{
		ShowMenu = false;
	}

	private void OnShowMenu()
	{
		ShowMenu = true;
	}

	public void ClearRedPoint()
	{
		ShowFiliRedPoint = false;
	}

	public bool ShowFiliRedPoint
	{
		get { return _showFiliRedPoint; }
		set { SetProperty(ref _showFiliRedPoint, value); }
	}

	public bool ShowMenu
	{
		get { return _showMenu; }
		set { SetProperty(ref _showMenu, value); }
	}

	public ICommand ShowMenuCommand
	{
		get { return _showMenuCommand; }
		set { SetProperty(ref _showMenuCommand, value); }
	}

	public ICommand HideMenuCommand
	{
		get { return _hideMenuCommand; }
		set { SetProperty(ref _hideMenuCommand, value); }
	}

	public bool FactionAlert
	{
		get { return _factionAlert; }
		set { SetProperty(ref _factionAlert, value); }
	}

	public bool NewTeamMemberAlert
	{
		get { return _newTeamMemberAlert; }
		set { SetProperty(ref _newTeamMemberAlert, value); }
	}

	public bool LeftGroupOpen
	{
		get { return _leftGroupOpen; }
		set { SetProperty(ref _leftGroupOpen, value); }
	}

	public void CloseLeftGroup()
	{
		LeftGroupOpen = false;
	}

	public void OpenLeftGroup()
	{
		LeftGroupOpen = true;
	}

	public bool ControlGroupOpen
	{
		get { return _controlGroupOpen; }
		set { SetProperty(ref _controlGroupOpen, value); }
	}

	public void CloseControlGroup()
	{
		ControlGroupOpen = false;
	}

	public void OpenControlGroup()
	{
		ControlGroupOpen = true;
	}

	/// <summary>
	/// Mirrors GameManager.IsGameManager on each read and raises no change notification of its own.
	/// </summary>
	public bool Admin
	{
		get { return GameManager.IsGameManager; }
	}
}
