/*
 * One row of a point-allocation screen. It holds a value that starts at initPoint and moves in
 * steps of one, drawing from and returning to the FreePoint pool of the shared
 * FreePointAllocationEditor. Several rows can share one pool, so points added to one row are no
 * longer available to the others.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ValueEditor : MonoBehaviour
{
    public FreePointAllocationEditor playerPointEditor;
    public string elementName;
    public int initPoint;

    private int currentPoint;

    public Text elementNameText;
    public Text pointText;
    public Text valueText;

    public Button addButton;
    public Button subButton;

    private void Awake()
    {
        elementNameText.text = elementName;
        this.currentPoint = this.initPoint;
        this.pointText.text = this.initPoint.ToString();
        this.addButton.onClick.AddListener(this.OnClickAdd);
        this.subButton.onClick.AddListener(this.OnClickSub);
        this.UpdateSubButtonStatus();
    }

    public void Reset()
    {
        this.currentPoint = this.initPoint;
        this.pointText.text = this.currentPoint.ToString();
        this.UpdateSubButtonStatus();
    }

    /// <summary>
    /// Rebases the row: initPoint and currentPoint both become newValue, so PointAdded reads 0.
    /// FreePoint is not changed.
    /// </summary>
    public void Reset(int newValue)
    {
        this.currentPoint = this.initPoint = newValue;
        this.pointText.text = this.currentPoint.ToString();
        this.UpdateSubButtonStatus();
    }

    /// <summary>
    /// Each add takes one pool point. For example, with initPoint 5 and FreePoint 3, three adds
    /// reach currentPoint 8 and FreePoint 0, and a fourth click returns early.
    /// </summary>
    public void OnClickAdd()
    {
        if (this.playerPointEditor.FreePoint < 1)
        {
            return;
        }

        this.currentPoint++;
        this.pointText.text = this.currentPoint.ToString();
        GameLog.Info("click add " + this.playerPointEditor.FreePoint);
        GameLog.Info("currentPoint is " + this.currentPoint);
        this.UpdateSubButtonStatus();
        this.playerPointEditor.FreePoint--;
    }

    public void OnClickSub()
    {
        // Only points added above initPoint can be taken back, so clicks never bring the value
        // below initPoint.
        if (this.currentPoint <= this.initPoint)
        {
            return;
        }

        this.currentPoint--;
        this.pointText.text = this.currentPoint.ToString();
        GameLog.Info("click sub " + this.playerPointEditor.FreePoint);
        this.UpdateSubButtonStatus();
        this.playerPointEditor.FreePoint++;
    }

    private void UpdateSubButtonStatus()
    {
        // The sub button is shown only while something has been added above initPoint.
        if (this.currentPoint > this.initPoint)
        {
            this.subButton.gameObject.SetActive(true);
        }
        else
        {
            this.subButton.gameObject.SetActive(false);
        }
    }

    public int PointAdded
    {
        get { return this.currentPoint - this.initPoint; }
    }

    public int CurrentPoint
    {
        get
        {
            GameLog.Info("try to get the current point is " + this.currentPoint);
            return this.currentPoint;
        }
    }
}
