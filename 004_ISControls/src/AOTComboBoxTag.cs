/*
 * A ComboBox for tags whose list is shown in a custom filterable popup. The constructor creates
 * that popup and anchors it below the box. A left-button press and release on the box opens or
 * closes the popup, unless the popup recorded a close within the last half second. That check
 * keeps the click which closed the popup by taking focus from reopening it straight away.
 * ToSelSelection lets the popup pass a picked tag back to the box by ID.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IS.Controls
{
	/// <summary>
	/// 伴有Popup的ComboBox，用于Tag
	/// </summary>
	public class AOTComboBoxTag : ComboBox
	{
		/// <summary>
		/// 构造函数
		/// </summary>
		public AOTComboBoxTag()
			: base()
		{
			// The popup is built here, and its constructor binds to this box's ItemsSource and
			// reads its SelectedItem, so the popup is tied to this instance from the start.
			this.InitPopup();
			this.IsEditable = false;
		}

		/// <summary>
		/// 初始化Popup
		/// </summary>
		private void InitPopup()
		{
			this._popup = new AOTComboBoxTagPopup(this);
			this._popup.PlacementTarget = this;
			this._popup.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
			this._popup.MinWidth = this.ActualWidth;//Popup最小显示宽度为ComboBox的实际宽度
			this._popup.IsOpen = false;
		}

		/// <summary>
		/// Popup绑定的后台值
		/// </summary>
		private AOTComboBoxTagPopup _popup;

		/// <summary>
		/// 以鼠标单击方式打开和关闭Popup
		/// </summary>
		private bool IsClickDown = false;

		/// <summary>
		/// 重写左键按下事件
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnPreviewMouseLeftButtonDown(e);

			IsClickDown = true;
		}

		/// <summary>
		/// 重写左键弹起事件
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			base.OnPreviewMouseLeftButtonUp(e);

			// A toggle needs both a press seen by this control and no popup close in the last 0.5
			// s. A release after a press that started elsewhere does nothing.
			if(this._popup != null)
				if(this.CheckSetPopupCloseTime(this._popup.SetIsOpenFalseTime))
					if(this.IsClickDown)
						this._popup.IsOpen = !this._popup.IsOpen;

			// Cleared on every release, so the next toggle needs a fresh press.
			this.IsClickDown = false;
		}

		/// <summary>
		/// 检查鼠标单击操作频率是否高于0.5秒/次,是：则不进行打开操作；否：则进行打开操作
		/// </summary>
		/// <param name="popupclosetime">Popup关闭时间</param>
		/// <returns></returns>
		private bool CheckSetPopupCloseTime(DateTime popupclosetime)
		{
			TimeSpan t1 = new TimeSpan(popupclosetime.Ticks);
			TimeSpan t2 = new TimeSpan(DateTime.Now.Ticks);
			// Duration makes the gap absolute. A close stamped 0.2 s ago gives 0.2, so the method
			// returns false. The default DateTime.MinValue gives a very large gap, so it returns
			// true.
			TimeSpan t3 = t1.Subtract(t2).Duration();
			if(t3.TotalSeconds <= 0.5) return false;
			return true;
		}

		/// <summary>
		/// 将选中项定位到新选择的项目，这个方法服务于该类是为了方便在该类中Popup使用。
		/// 在testsystemparameter适配画面中，该方法被Popup和ComboBox同时使用，由于SelectedItem多次赋值的不确定性，
		/// 可能造成显示混乱的问题，为了解决此问题，该方法专供Conbobox使用。
		/// </summary>
		/// <param name="tagID"></param>
		public void ToSelSelection(Guid tagID)
		{
			// Linear scan of Items. The first Tag with a matching ID is selected and non-Tag items
			// are skipped. If nothing matches, the selection stays unchanged.
			foreach(var item in Items)
			{
				var tag = item as IS.Core.Tag;
				if(tag != null)
				{
					if(tag.ID.Equals(tagID))
					{
						this.SelectedItem = item;
						break;
					}
				}
			}
		}
	}
}
