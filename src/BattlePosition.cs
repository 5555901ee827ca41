/*
 * Builds the battle's twenty seat slots from anchor RectTransforms and provides reference points
 * for placing units. Init runs from Start and works on four rows. For each row it measures from a
 * start anchor to an end anchor, spaces five points evenly along that line, converts them to
 * screen points, and stores each one as a CombatSeat tagged with camp, row and order. A CombatSeat
 * later turns its stored screen point back into a world position through the main camera. The
 * static Instance is set in Awake, so other scripts can reach it from their Start onward.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BattlePosition : MonoBehaviour
{

    public static BattlePosition Instance;
    /// <summary>
    /// LA→LB and RA→RB feed the 第二排 seats, and LA1→LB1 and RA1→RB1 feed the 第一排 seats; the L
    /// anchors build the 敌方 side and the R anchors the 友方 side.
    /// </summary>
    public RectTransform LA, LB, LA1, LB1,
        RA, RB, RA1, RB1
    ;
    public RectTransform LC, RC;
    public RectTransform PreviewContainer;
    public GameObject PreviewTemplate;
    public Vector3 LeftCenterPosition => this.LC.position;

    public Vector3 RightCenterPosition => this.RC.position;

    public Vector2 ScreenCenterPosition
    {
        get
        {
            // Casts a zero-length 2D ray at the world point under the screen centre, so a real
            // point comes back only when a 2D collider covers that spot; with no hit, the default
            // RaycastHit2D point is (0,0). Screen.width / 2 is integer division, e.g. 1921 gives
            // 960.
            RaycastHit2D hit = Physics2D.Raycast(
                Camera.main.ScreenToWorldPoint(
                    new UnityEngine.Vector2(
                        Screen.width / 2,
                        Screen.height / 2
                    )),
                Vector2.zero
            );
            return hit.point;
        }
    }

    void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        this.Init();
    }
    [SerializeField]
    public List<CombatSeat> Seats = new List<CombatSeat>();
    /// <summary>
    /// Clears Seats first, so calling Init again rebuilds the twenty seats rather than appending to
    /// them. Each row is split into four equal steps, giving five seats with both anchors included:
    /// LA at (0,0) and LB at (8,4) give steps of 2 and 1 and seats at (0,0), (2,1), (4,2), (6,3),
    /// (8,4).
    /// </summary>
    public void Init()
    {
        Seats.Clear();
        // Spans are absolute values, so seats always step toward larger x and y from the A anchor;
        // a row ends on its B anchor only when B lies up and to the right of A.
        float L2Width = Math.Abs(LA.position.x - LB.position.x);
        float L2Height = Math.Abs(LA.position.y - LB.position.y);

        float L1Width = Math.Abs(LA1.position.x - LB1.position.x);
        float L1Height = Math.Abs(LA1.position.y - LB1.position.y);

        float L2WidthInterval = L2Width / 4;
        float L2HeightInterval = L2Height / 4;
        float L1WidthInterval = L1Width / 4;
        float L1HeightInterval = L1Height / 4;

        float R2Width = Math.Abs(RA.position.x - RB.position.x);
        float R2Height = Math.Abs(RA.position.y - RB.position.y);

        float R2WidthInterval = R2Width / 4;
        float R2HeightInterval = R2Height / 4;

        float R1Width = Math.Abs(RA1.position.x - RB1.position.x);
        float R1Height = Math.Abs(RA1.position.y - RB1.position.y);

        float R1WidthInterval = R1Width / 4;
        float R1HeightInterval = R1Height / 4;

        // Seats are added in pairs for each order, 第二排 then 第一排, all tagged 敌方, which fills
        // Seats[0..9].
        for (int i = 0; i < 5; i++)
        {
            var pos = new Vector3(LA.position.x + L2WidthInterval * i, LA.position.y + L2HeightInterval * i, LA.position.z);
            var pos1 = new Vector3(LA1.position.x + L1WidthInterval * i, LA1.position.y + L1HeightInterval * i, LA1.position.z);
            // With a null camera the world x and y are used directly as the screen point, which
            // matches a Screen Space - Overlay canvas.
            var screenPoint = RectTransformUtility.WorldToScreenPoint(null, pos);
            var screenPoint1 = RectTransformUtility.WorldToScreenPoint(null, pos1);
            // The order value is i + 1, so the five seats of a row get orders 1 to 5.
            CombatSeat seat = new CombatSeat(Components.Battle.Scripts.BattleScreenCamp.敌方, Hope.Common.Model.BattleRow.第二排, (Hope.Common.Model.BattleUnitOrder)(byte)(i + 1), screenPoint);
            Seats.Add(seat);
            CombatSeat seat1 = new CombatSeat(Components.Battle.Scripts.BattleScreenCamp.敌方, Hope.Common.Model.BattleRow.第一排, (Hope.Common.Model.BattleUnitOrder)(byte)(i + 1), screenPoint1);
            Seats.Add(seat1);
        }

        // Repeats the same pattern with the RA anchors and the 友方 camp, filling Seats[10..19].
        for (int i = 0; i < 5; i++)
        {

            var pos = new Vector3(RA.position.x + R2WidthInterval * i, RA.position.y + R2HeightInterval * i, RA.position.z);
            var pos1 = new Vector3(RA1.position.x + R1WidthInterval * i, RA1.position.y + R1HeightInterval * i, RA1.position.z);
            var screenPoint = RectTransformUtility.WorldToScreenPoint(null, pos);
            var screenPoint1 = RectTransformUtility.WorldToScreenPoint(null, pos1);
            CombatSeat seat = new CombatSeat(Components.Battle.Scripts.BattleScreenCamp.友方, Hope.Common.Model.BattleRow.第二排, (Hope.Common.Model.BattleUnitOrder)(byte)(i + 1), screenPoint);
            Seats.Add(seat);
            CombatSeat seat1 = new CombatSeat(Components.Battle.Scripts.BattleScreenCamp.友方, Hope.Common.Model.BattleRow.第一排, (Hope.Common.Model.BattleUnitOrder)(byte)(i + 1), screenPoint1);
            Seats.Add(seat1);
        }
    }

}
/// <summary>
/// Serializable so the Seats list shows in the inspector. It keeps the screen point captured when
/// Init ran, so a seat does not follow later layout changes.
/// </summary>
[Serializable]
public class CombatSeat
{
    public string name;
    public Components.Battle.Scripts.BattleScreenCamp ScreenCamp;
    public Hope.Common.Model.BattleRow Row;
    public Hope.Common.Model.BattleUnitOrder Order;
    public Vector3 ScreenPoint;
    public Vector3 OriginalPosition
    {
        get
        {
            // ScreenPoint came from a Vector2, so its z is 0, meaning distance 0 from the camera;
            // x and y are kept and z is replaced by 50.
            Vector3 point = Camera.main.ScreenToWorldPoint(this.ScreenPoint);
            return new Vector3(point.x, point.y, 50);
        }
    }
    public bool IsModelLoaded;

    public CombatSeat(
        Components.Battle.Scripts.BattleScreenCamp screenCamp,
        Hope.Common.Model.BattleRow row,
        Hope.Common.Model.BattleUnitOrder order,
        Vector3 screenPoint
    )
    {
        this.ScreenCamp = screenCamp;
        this.Row = row;
        this.Order = order;
        this.ScreenPoint = screenPoint;
        // Joins the enum names of camp, row and order with underscores, e.g. 友方_第一排_ followed by
        // the order's name.
        this.name = string.Format("{0}_{1}_{2}", this.ScreenCamp, this.Row, this.Order);
    }
    public override string ToString()
    {
        return string.Format("ScreenCamp={0},Row={1},Order={2}", this.ScreenCamp, this.Row, this.Order);
    }
}
