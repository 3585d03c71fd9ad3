/*
 * Filterable popup for AOTComboBoxAlarm. It follows the box's ItemsSource through a one-way
 * binding and rebuilds tempFilterCollection whenever that source or FilterText changes. Each
 * rebuild raises PropertyChanged so bindings on the collection refresh. Losing focus, keyboard
 * focus or mouse capture closes the popup and stamps SetIsOpenFalseTime, which the box reads to
 * suppress an immediate reopen. On opening, it syncs the list selection with the box's selected
 * alarm and clears the filter box. A click on a list item closes the popup and hands the alarm's
 * ID to the box's ToSelSelection, so the box selects its own item rather than the object shown
 * here.
 */
using IS.Core;
using IS.Helper;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace IS.Controls
{
	/// <summary>
	/// 伴有Popup的ComboBox，用于Alarm
	/// </summary>
	public partial class AOTComboBoxAlarmPopup : Popup, INotifyPropertyChanged
	{
		/// <summary>
		/// FilterText属性
		/// </summary>
		public static readonly DependencyProperty FilterTextProperty =
			DependencyProperty.Register("FilterText", typeof(string), typeof(AOTComboBoxAlarmPopup), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnFilterTextChanged));

		/// <summary>
		/// 过滤文本
		/// </summary>
		public string FilterText
		{
			get { return (string)this.GetValue(FilterTextProperty); }
			set { this.SetValue(FilterTextProperty, value); }
		}

		/// <summary>
		/// 所属的ComboBox
		/// </summary>
		private AOTComboBoxAlarm _combo;

		/// <summary>
		/// FilterText改变时触发该方法
		/// </summary>
		/// <param name="d"></param>
		/// <param name="e"></param>
		private static void OnFilterTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((AOTComboBoxAlarmPopup)d).OnFilterTextChange(e);
		}

		/// <summary>
		/// FilterText改变时触发该方法
		/// </summary>
		/// <param name="e"></param>
		public void OnFilterTextChange(DependencyPropertyChangedEventArgs e)
		{
			this.FilterPredicate();
		}

		/// <summary>
		/// tempFilterCollection
		/// </summary>
		public Alarms tempFilterCollection { get; set; }

		/// <summary>
		/// 通知PropertyChanged
		/// </summary>
		/// <param name="propName"></param>
		private void NotifyPropertyChanged(string propName)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
			}
		}

		/// <summary>
		/// SelectedFilterAlarmIDProperty属性
		/// </summary>
		public static readonly DependencyProperty SelectedFilterAlarmIDProperty =
			DependencyProperty.Register("SelectedFilterAlarmID", typeof(Guid), typeof(AOTComboBoxAlarmPopup), new UIPropertyMetadata());

		/// <summary>
		/// 选中的AlarmID
		/// </summary>
		public Guid SelectedFilterAlarmID
		{
			get { return (Guid)this.GetValue(SelectedFilterAlarmIDProperty); }
			set { this.SetValue(SelectedFilterAlarmIDProperty, value); }
		}

		/// <summary>
		/// ComboItemsource属性
		/// </summary>
		public static readonly DependencyProperty ComboItemsourceProperty =
			DependencyProperty.Register("ComboItemSource", typeof(Alarms), typeof(AOTComboBoxAlarmPopup), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnComboItemsourceChanged));

		/// <summary>
		/// ComboBox的数据源
		/// </summary>
		public Alarms ComboItemsource
		{
			get { return (Alarms)this.GetValue(ComboItemsourceProperty); }
			set { this.SetValue(ComboItemsourceProperty, value); }
		}

		/// <summary>
		/// ComboItemsource改变时触发该方法
		/// </summary>
		/// <param name="d"></param>
		/// <param name="e"></param>
		private static void OnComboItemsourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((AOTComboBoxAlarmPopup)d).OnComboItemsourceChange(e);
		}

		/// <summary>
		/// ComboItemsource改变时触发该方法
		/// </summary>
		/// <param name="e"></param>
		public void OnComboItemsourceChange(DependencyPropertyChangedEventArgs e)
		{
			this.FilterPredicate();
		}

		/// <summary>
		/// 根据AOTComboAlram中的数据源clone成新的RealAlarm列表,然后根据过滤器对新列表进行过滤，过滤完毕后再新列表更新过滤器
		/// 从而达到更新过滤器的目的。
		/// </summary>
		private void FilterPredicate()
		{
			try
			{
				// After the first pass the same collection instance is reused, so it is cleared
				// rather than replaced. Only the first pass creates it.
				if(this.tempFilterCollection != null)
				{
					this.tempFilterCollection.Clear();
				}
				else
					this.tempFilterCollection = new Alarms(null);

				// With no source items the list stays empty, and the finally block still raises
				// the notification.
				if(this.ComboItemsource == null || this.ComboItemsource.Count == 0) return;
				// Null, empty or whitespace-only filter text shows every source item.
				if(this.FilterText == null || string.IsNullOrEmpty(this.FilterText.Trim()))
				{
					var list = this.ComboItemsource;
					foreach(var item in list)
					{
						// Each entry is a new Alarm passed through BeReplaced with the source
						// item. List entries are therefore distinct objects from the box's items,
						// and selection is matched by ID.
						Alarm alarm = new Alarm();
						alarm.BeReplaced(item);
						this.tempFilterCollection.Add(alarm);

						// There is no break, so if several entries share the selected ID, the last
						// one added stays selected.
						if(alarm.ID.Equals(this.SelectedFilterAlarmID))
						{
							this.PART_ListBox.SelectedItem = alarm;
						}
					}
				}
				else
				{
					// The text is lowercased but not trimmed, so surrounding spaces take part in
					// the match. For example, "Pump" becomes "pump" and matches an item named
					// "Feed PUMP".
					var filter = (this.FilterText ?? string.Empty).ToLower();
					var list = this.ComboItemsource;
					foreach(var item in list)
					{
						// An item is kept if the filter is a substring of its lowercased Name,
						// Area or Tag text. Null or empty fields never match.
						bool bname = !string.IsNullOrEmpty(item.Name) && item.Name.ToLower().Contains(filter) ? true : false;
						bool barea = !string.IsNullOrEmpty(item.Area) && item.Area.ToLower().Contains(filter) ? true : false;
						bool btag = item.Tag != null && !string.IsNullOrEmpty(item.Tag.ToString()) && item.Tag.ToString().ToLower().Contains(filter) ? true : false;

						if(bname || barea || btag)
						{
							Alarm alarm = new Alarm();
							alarm.BeReplaced(item);
							this.tempFilterCollection.Add(alarm);

							if(alarm.ID.Equals(this.SelectedFilterAlarmID))
							{
								this.PART_ListBox.SelectedItem = alarm;
							}
						}
					}
				}
			}
			catch(Exception ex)
			{
				// Exceptions are logged and swallowed, and entries added before the failure stay
				// in the list.
				Injection.WriteLine(ex);
			}
			finally
			{
				// Raised on every pass, including the early return and failure, because
				// tempFilterCollection is a plain property with no change notification of its own.
				this.NotifyPropertyChanged("tempFilterCollection");
			}
		}

		/// <summary>
		/// SetIsOpenFalseTime属性
		/// </summary>
		public static readonly DependencyProperty SetIsOpenFalseTimeProperty =
			DependencyProperty.Register("SetIsOpenFalseTime", typeof(DateTime), typeof(AOTComboBoxAlarmPopup), new UIPropertyMetadata(DateTime.MinValue));

		/// <summary>
		/// Popup关闭时间
		/// </summary>
		public DateTime SetIsOpenFalseTime
		{
			get { return (DateTime)this.GetValue(SetIsOpenFalseTimeProperty); }
			set { this.SetValue(SetIsOpenFalseTimeProperty, value); }
		}

		/// <summary>
		/// 构造函数
		/// </summary>
		public AOTComboBoxAlarmPopup(AOTComboBoxAlarm comboBox)
		{
			this.InitializeComponent();

			this._combo = comboBox;

			// The box's current selection is read before the binding below is set, so any filter
			// pass that the binding triggers already knows which ID to select.
			var selectitem = comboBox.SelectedItem as Alarm;
			if(selectitem != null) this.SelectedFilterAlarmID = selectitem.ID;

			// One-way binding: the popup follows the box's ItemsSource and never writes back. Each
			// change runs FilterPredicate through the property callback.
			var bind = new System.Windows.Data.Binding() { Path = new PropertyPath("ItemsSource"), Source = this._combo, Mode = System.Windows.Data.BindingMode.OneWay };
			this.SetBinding(ComboItemsourceProperty, bind);

			// Each lost-focus or lost-capture handler closes the popup and stamps the close time,
			// which the box's half-second check reads.
			this.Opened += new EventHandler(AOTComboBoxAlarmPopup_Opened);
			this.LostFocus += new RoutedEventHandler(AOTComboBoxAlarmPopup_LostFocus);
			this.LostMouseCapture += new MouseEventHandler(AOTComboBoxAlarmPopup_LostMouseCapture);
			this.LostKeyboardFocus += new KeyboardFocusChangedEventHandler(AOTComboBoxAlarmPopup_LostKeyboardFocus);
		}

		void AOTComboBoxAlarmPopup_LostFocus(object sender, System.Windows.RoutedEventArgs e)
		{
			// Only an open popup is closed and stamped, so repeated lose events on a closed popup
			// do not move the timestamp.
			if(this.IsOpen == true)
			{
				this.IsOpen = false;
				this.SetIsOpenFalseTime = DateTime.Now;
			}
		}

		void AOTComboBoxAlarmPopup_LostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
		{
			if(this.IsOpen == true)
			{
				this.IsOpen = false;
				this.SetIsOpenFalseTime = DateTime.Now;
			}
		}

		void AOTComboBoxAlarmPopup_LostMouseCapture(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if(this.IsOpen == true)
			{
				this.IsOpen = false;
				this.SetIsOpenFalseTime = DateTime.Now;
			}
		}

		void AOTComboBoxAlarmPopup_Opened(object sender, EventArgs e)
		{
			// The list is searched only when the box's selection differs from the stored ID, and
			// the first matching entry is selected.
			var selectitem = _combo.SelectedItem as Alarm;
			if(selectitem != null)
			{
				if(!this.SelectedFilterAlarmID.Equals(selectitem.ID))
				{
					this.SelectedFilterAlarmID = selectitem.ID;

					if(this.tempFilterCollection != null && this.tempFilterCollection.Count > 0)
					{
						foreach(var item in this.tempFilterCollection)
						{
							if(item.ID.Equals(this.SelectedFilterAlarmID))
							{
								this.PART_ListBox.SelectedItem = item;
								break;
							}
						}
					}
				}
			}

			// Focus moves to the filter box so typing filters at once, and its text is cleared on
			// every open.
			this.PART_FilterBox.Focus();
			this.PART_FilterBox.Clear();
		}

		/// <summary>
		/// 鼠标操作时选择项目的过程中,不要触发ComboBox控件的SelectionChanged事件
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			//判断popup中查询的是否是ItemsControl中的ListBoxItem,由查询结果可得出是否触发相关的点击操作
			ListBoxItem item = GetAncestor<ListBoxItem>(e.OriginalSource as DependencyObject, (DependencyObject)this.PART_ListBox);

			// A click outside any list item, such as in the filter box, goes straight to the base
			// handling.
			if(item != null)
			{
				// The popup closes before the type check. An item whose content is not an Alarm
				// still closes the popup, but returns without storing an ID, without stamping a
				// close time and without calling base.
				this.IsOpen = false;
				Alarm alarm = item.Content as Alarm;
				if(alarm == null)
					return;
				this.SelectedFilterAlarmID = alarm.ID;
				// The ID is passed rather than the item because list entries are separate objects
				// from the box's Items.
				this._combo.ToSelSelection(this.SelectedFilterAlarmID);
				// Stamped like the lost-focus handlers, so a click on the box within 0.5 s does
				// not reopen the popup.
				this.SetIsOpenFalseTime = DateTime.Now;
			}

			base.OnPreviewMouseLeftButtonDown(e);
		}

		/// <summary>
		/// 获取指定<paramref name="descendant"/>对象中搜寻到到的<typeparamref name="T"/>对象
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="descendant">指定的对象</param>
		/// <param name="upperLimit">向上搜寻的范围</param>
		/// <returns></returns>
		private T GetAncestor<T>(DependencyObject descendant, DependencyObject upperLimit) where T : DependencyObject
		{
			// Returns the first T on the path from descendant upward, including descendant itself,
			// and stops before reaching upperLimit. Returns null if none is found or descendant is
			// null.
			if(descendant != null)
			{
				DependencyObject ancestor = descendant;

				// Visual elements step to their visual parent. Other nodes, such as text content
				// elements, step to their logical parent.
				while(ancestor != null && ancestor != upperLimit)
				{
					T result = ancestor as T;

					if(result != null)
						return result;
					else if(ancestor is System.Windows.Media.Visual)
						ancestor = System.Windows.Media.VisualTreeHelper.GetParent(ancestor);
					else
						ancestor = System.Windows.LogicalTreeHelper.GetParent(ancestor);
				}
			}

			return null;
		}

		/// <summary>
		/// Raised by NotifyPropertyChanged, only for tempFilterCollection.
		/// </summary>
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
	}
}
