using System.ComponentModel;
using System.Windows.Forms;
using MisaZo.Win.Forms.Interfaces;
using MisaZo.Win.Forms.Types;

namespace MisaZo.Win.Forms.Controls
{
	/// <summary> A panel that can size its height to its content (AutoSizeY) while its width stays as set. </summary>
	public class PanelEx : Panel, IAutoSizingControl
	{
		private AutoSizeMode? _autoSizeY;

		public override bool AutoSize
		{
			get => base.AutoSize;
			// AutoSize, AutoSizeY and layout all go through AutoSizingControlCommon, so changes to
			// one must stay in step with the others.
			set => AutoSizingControlCommon.SetAutoSize(this, () => base.AutoSize = value, value);
		}

		[DefaultValue(null)]
		public AutoSizeMode? AutoSizeY
		{
			get => _autoSizeY;
			set => AutoSizingControlCommon.SetAutoSizeY(this, ref _autoSizeY, value);
		}

		protected override void OnLayout(LayoutEventArgs levent) => AutoSizingControlCommon.OnLayout(this, () => base.OnLayout(levent));
	}
}
