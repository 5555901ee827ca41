/*
 * Lets the player submit a code: the bound SubmitCommand sends RefCode in an
 * Operation_ActivationCodeRequest operation event.
 */
using Components.IPL.Scripts;
using Hope.Common.Code;
using Newtonsoft.Json;
using Peppermint.DataBinding;
using UnityEngine;
using UnityEngine.UI;

public class 视图_礼包码:BaseViewModel<视图_礼包码>
{
    private string _refCode;
    public string RefCode
    {
        get => _refCode;
        set => SetProperty(ref _refCode, value);
    }

    private ICommand _submitCommand;

    public ICommand SubmitCommand
    {
        get => _submitCommand;
        set => SetProperty(ref _submitCommand, value);
    }
    
    protected override void OnStart()
    {
        SubmitCommand = new DelegateCommand(OnClickSubmit);
    }

    void OnClickSubmit()
    {
        // RefCode is sent unchecked, so an empty or null value is sent as it is. The view stays
        // shown afterwards.
        NetworkFactory.SendOperationEvent(OperationEventCode.Operation_ActivationCodeRequest, new object[]{RefCode});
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
