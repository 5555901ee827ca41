/*
 * Binds the NPC dialogue panel through BaseViewModel; here its enable, disable, start, show and
 * hide hooks are all empty.
 */
using Hope.Common.Code;
using Hope.Common.Protocol;
using Peppermint.DataBinding;
using UnityEngine;

public class 视图_NPC对话面板 : BaseViewModel<视图_NPC对话面板>
{
	private void OnEnable()
	{
	}

	private void OnDisable()
	{
	}

	protected override void OnStart()
	{
		
	}

	protected override void OnShowStart()
	{
		
	}

	protected override void OnShowFinished()
	{
		
	}

	protected override void OnHideStart()
	{
		
	}

	protected override void OnHideFinished()
	{
		
	}
}
