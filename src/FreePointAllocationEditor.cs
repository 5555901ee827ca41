/*
 * Lets the player spread a pool of free points over four attributes (Hp, Mp, Ap, Sp) and preview
 * the result before saving. Each attribute has an EditorItemViewModel whose commands move one
 * point between the shared pool and that attribute, never below its starting points; every change
 * refreshes all four items' buttons and recomputes all four values through
 * CharacterObject.CalculateAttribute. Long-press handlers run a self-restarting coroutine that
 * repeats an item's add or reduce action faster each step. Setup must follow Awake, which creates
 * the items; Start publishes the editor as a binding source.
 */
using System.Collections.Generic;
using Hope.Common.Code;
using Animancer;
using Components.Player.Scripts;
using DG.Tweening;

using Hope.Common.Meta.Model;
using Peppermint.DataBinding;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 自由编排功能
/// 1,获取角色初始化数据
/// 2,知道如何计算最终的属性
/// 3.发送数据给服务器
/// 
/// </summary>
public class FreePointAllocationEditor : BindableMonoBehaviour
{
	public string DataContextName;

	/// <summary>
	/// Each item reads and changes the editor's FreePoint, so all four draw from one pool.
	/// </summary>
	public class EditorItemViewModel : BindableObject
	{

		private FreePointAllocationEditor _editor;

		public System.Action AddAction, ReduceAction;

		public EditorItemViewModel(FreePointAllocationEditor editor)
		{
			_editor = editor;

			AddPoint = new DelegateCommand(OnClickAddButton);
			ReducePoint = new DelegateCommand(OnClickReduceButton);

			// Add and Reduce are exposed as delegates so the long-press coroutine can repeat them
			// without the click handlers' LongTouchTime check.
			AddAction = Add;
			ReduceAction = Reduce;
		}

		/// <summary>
		/// Starting and current values are both reset, so the starting points become the floor
		/// Reduce will not go below; the button refresh reads the editor's FreePoint, so that must
		/// be set first.
		/// </summary>
		public void Setup(int initPoint, int initValue)
		{
			InitValue = initValue;
			CurrentValue = initValue;

			InitPoint = initPoint;
			CurrentPoint = initPoint;

			RefreshBotton();
		}

		private void OnClickAddButton()
		{
			// A positive LongTouchTime means a long press was repeating; the click that ends it
			// stops the coroutine and clears the timer instead of adding one more point.
			if (_editor.LongTouchTime > 0f)
			{
				_editor.StopAllCoroutines();
				_editor.LongTouchTime = 0f;
				return;
			}

			Add();
		}

		private void OnClickReduceButton()
		{
			Debug.LogFormat("on click reduce button");
			if (_editor.LongTouchTime > 0f)
			{				
				_editor.StopAllCoroutines();
				_editor.LongTouchTime = 0f;
				return;
			}

			Reduce();
		}


		private void Add()
		{
			// A point moves only while the pool is non-empty; every item is then refreshed because
			// the pool change can hide all add buttons.
			if (_editor.FreePoint > 0)
			{
				CurrentPoint++;
				_editor.FreePoint--;

				_editor.RefreshAllButton();
				_editor.UpdateValue();
			}
		}

		private void Reduce()
		{
			// Points given at Setup cannot be removed; e.g. with InitPoint 5 and CurrentPoint 7,
			// two reduces return 2 to the pool and a third does nothing.
			if (CurrentPoint > InitPoint)
			{
				CurrentPoint--;
				_editor.FreePoint++;

				_editor.RefreshAllButton();
				_editor.UpdateValue();
			}
		}

		public void RefreshBotton()
		{
			// Add shows while any free point is left; reduce shows only when this item holds
			// points above its starting amount.
			if (_editor.FreePoint > 0)
			{
				ShowAddButton = true;
			}
			else
			{
				ShowAddButton = false;
			}

			if (CurrentPoint > InitPoint)
			{
				ShowReduceButton = true;
			}
			else
			{
				ShowReduceButton = false;
			}
		}

		private ICommand _addPoint;
		/// <summary>
		/// 自由点加点
		/// </summary>
		public ICommand AddPoint
		{
			get { return _addPoint; }
			set { SetProperty(ref _addPoint, value); }
		}
		private ICommand _reducePoint;
		/// <summary>
		/// 自由点缩点
		/// </summary>
		public ICommand ReducePoint
		{
			get { return _reducePoint; }
			set { SetProperty(ref _reducePoint, value); }
		}
		/// <summary>
		/// 显示增加按钮
		/// </summary>
		private bool _showAddButton;

		public bool ShowAddButton
		{
			get { return _showAddButton; }
			set { SetProperty(ref _showAddButton, value); }
		}
		/// <summary>
		/// 显示减少按钮
		/// </summary>
		private bool _showReduceButton;

		public bool ShowReduceButton
		{
			get { return _showReduceButton; }
			set { SetProperty(ref _showReduceButton, value); }
		}
		private int initValue;

		public int InitValue
		{
			get { return initValue; }
			set { SetProperty(ref initValue, value); }
		}
		private int initPoint;

		public int InitPoint
		{
			get { return initPoint; }
			set { SetProperty(ref initPoint, value); }
		}
		private int currentValue;

		public int CurrentValue
		{
			get { return currentValue; }
			set { SetProperty(ref currentValue, value); }
		}
		private int currentPoint;

		public int CurrentPoint
		{
			get { return currentPoint; }
			set { SetProperty(ref currentPoint, value); }
		}
	}

	public ICommand SavePointCommand { get; set; }



	public EditorItemViewModel HpViewModel { get; set; }
	public EditorItemViewModel MpViewModel { get; set; }
	public EditorItemViewModel ApViewModel { get; set; }
	public EditorItemViewModel SpViewModel { get; set; }

	/// <summary>
	/// 100 is used unless Setup sets another pool size.
	/// </summary>
	private int freePoint = 100;

	/// <summary>
	/// 自由点
	/// </summary>
	public int FreePoint
	{
		get { return freePoint; }
		set { SetProperty(ref freePoint, value); }
	}

	/// <summary>
	/// Repeat rate for long presses; each handler resets it to 10 and each coroutine step raises it
	/// by 5.
	/// </summary>
	private int AddedCountPerSecond = 10;
	/// <summary>
	/// Seconds waited during the current long press; zero means no press is repeating, which the
	/// click handlers check.
	/// </summary>
	public float LongTouchTime = 0;

	void Awake()
	{
		HpViewModel = new EditorItemViewModel(this);
		MpViewModel = new EditorItemViewModel(this);
		ApViewModel = new EditorItemViewModel(this);
		SpViewModel = new EditorItemViewModel(this);
	}

	// Use this for initialization
	void Start()
	{
		RefreshAllButton();

		// The save command is set before the editor is registered as a binding source under
		// DataContextName.
		SavePointCommand = new DelegateCommand(SavePoint);
		BindingHelper.AddSource(DataContextName, this);
	}

	private void SavePoint()
	{
		// Sends the four current point totals in Hp, Mp, Ap, Sp order, then opens a page by name
		// on the player panel.
		NetworkFactory.SendOperation(OperationCode.CharacterAssignableAttributeSave, new object[]
		{
			HpViewModel.CurrentPoint, MpViewModel.CurrentPoint, ApViewModel.CurrentPoint, SpViewModel.CurrentPoint
		});

		PlayerViewModel.Instance.Panel.OpenPageByName("属性");
	}
	/// <summary>
	/// 编辑开始更新数值
	/// </summary>
	public void UpdateValue()
	{
		// All four values are recomputed from all four point totals at once, since the calculation
		// takes them together.
		int health, mana, attackPower, def;
		CharacterObject.CalculateAttribute(HpViewModel.CurrentPoint, MpViewModel.CurrentPoint
			, ApViewModel.CurrentPoint,
			SpViewModel.CurrentPoint, out health, out mana, out attackPower, out def);
		HpViewModel.CurrentValue = health;
		MpViewModel.CurrentValue = mana;
		ApViewModel.CurrentValue = attackPower;
		SpViewModel.CurrentValue = def;
	}

	public void Setup(int hpPoint, int hpValue, int mpPoint, int mpValue, int apPoint, int apValue, int spPoint, int spValue, int freePoint)
	{
		// FreePoint is set before the items so each item's button refresh sees the new pool.
		FreePoint = freePoint;
		HpViewModel.Setup(hpPoint, hpValue);
		MpViewModel.Setup(mpPoint, mpValue);
		ApViewModel.Setup(apPoint, apValue);
		SpViewModel.Setup(spPoint, spValue);
	}

	//刷新按钮状态
	public void RefreshAllButton()
	{
		HpViewModel.RefreshBotton();
		MpViewModel.RefreshBotton();
		ApViewModel.RefreshBotton();
		SpViewModel.RefreshBotton();
	}

	System.Collections.IEnumerator UpdateItemViewModel(System.Action action)
	{
		// Each step speeds up: after a handler resets the rate to 10, the first wait is 1/15 s
		// (about 0.067), then 1/20 s, 1/25 s and so on.
		if (AddedCountPerSecond < 2)
		{
			AddedCountPerSecond = 10;
		}
		else
		{
			AddedCountPerSecond += 5;
		}

		var wait = 1f / AddedCountPerSecond;
		LongTouchTime += wait;
		yield return new WaitForSeconds(wait);
		action.Invoke();
		// Each step starts a new copy of itself while the pool holds points; once the pool is
		// empty the press timer is cleared.
		if (freePoint > 0)
		{
			StartCoroutine(UpdateItemViewModel(action));
		}
		else
		{
			LongTouchTime = 0;
		}
	}

	public void OnLongTouchHpAdd()
	{
		// Stopping all coroutines first leaves only one long-press loop running; every handler
		// below does the same with its own item and action.
		StopAllCoroutines();
		AddedCountPerSecond = 10;
		StartCoroutine(UpdateItemViewModel(HpViewModel.AddAction));
	}

	public void OnLongTouchHpReduce()
	{
		StopAllCoroutines();
		AddedCountPerSecond = 10;
		StartCoroutine(UpdateItemViewModel(HpViewModel.ReduceAction));
	}

	public void OnLongTouchMpAdd()
	{
		StopAllCoroutines();
		AddedCountPerSecond = 10;
		StartCoroutine(UpdateItemViewModel(MpViewModel.AddAction));
	}

	public void OnLongTouchMpReduce()
	{
		StopAllCoroutines();
		AddedCountPerSecond = 10;
		StartCoroutine(UpdateItemViewModel(MpViewModel.ReduceAction));
	}

	public void OnLongTouchApAdd()
	{
		StopAllCoroutines();
		AddedCountPerSecond = 10;
		StartCoroutine(UpdateItemViewModel(ApViewModel.AddAction));

	}
	public void OnLongTouchApReduce()
	{
		StopAllCoroutines();
		AddedCountPerSecond = 10;
		StartCoroutine(UpdateItemViewModel(ApViewModel.ReduceAction));

	}

	public void OnLongTouchSpAdd()
	{
		StopAllCoroutines();
		AddedCountPerSecond = 10;
		StartCoroutine(UpdateItemViewModel(SpViewModel.AddAction));
	}
	public void OnLongTouchSpReduce()
	{
		StopAllCoroutines();
		AddedCountPerSecond = 10;
		StartCoroutine(UpdateItemViewModel(SpViewModel.ReduceAction));
	}

}
