/*
 * Base dialog for picking which of a rail point's models get a file: a subclass supplies the
 * models by filling mModelBases in InitalizeModels, which OnLoad calls before InitalizeTitle and
 * before the list is filled. Items are shown by milavanName, and ItemCheck vetoes checking any
 * model marked Created. Clicking OK copies the checked models into milavanModels and the checkbox
 * into mCreateModel, then the button's DialogResult closes the dialog, so callers read these
 * fields after ShowDialog returns OK.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Bentley.ResourceManagement;
using milavan.BIMDesign.Core;
using milavan.BIMDesign.Model;

namespace milavan.BIMDesign.UI
{
    /// <summary>
    /// 创建模型文件：勾选工点的模型（文件已生成的不可勾选），可选是否立即生成文件
    /// </summary>
    public abstract class CreateModelFileForm<TModel> : Form
        where TModel : milavanModelBase, new()
    {
        protected TModel mModelBase = new TModel();
        protected List<milavanModelBase> mModelBases = new List<milavanModelBase>();
        private readonly CheckedListBox modelList = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true, DisplayMember = "milavanName" };
        private readonly CheckBox createCheck = new CheckBox { Text = "立即生成文件", Checked = true, Dock = DockStyle.Bottom };

        /// <summary>
        /// 确定后为勾选的模型
        /// </summary>
        public List<milavanModelBase> milavanModels = new List<milavanModelBase>();

        /// <summary>
        /// 是否立即生成文件
        /// </summary>
        public bool mCreateModel = true;

        protected CreateModelFileForm(EBDEnum.CivilTypes civilType)
        {
            CivilType = civilType;
            Text = "创建模型文件";
            StartPosition = FormStartPosition.CenterScreen;
            var ok = new Button { Text = "确定", DialogResult = DialogResult.OK, Dock = DockStyle.Right };
            var cancel = new Button { Text = "取消", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
            var buttons = new Panel { Height = 30, Dock = DockStyle.Bottom };
            buttons.Controls.AddRange(new Control[] { ok, cancel });
            // Docking is laid out from the last-added control backwards, so the button panel takes
            // the bottom edge first, the checkbox sits above it and the list fills the remaining
            // space.
            Controls.AddRange(new Control[] { modelList, createCheck, buttons });
            AcceptButton = ok;
            CancelButton = cancel;
            modelList.ItemCheck += (s, e) =>
            {
                // Setting NewValue cancels the check before it takes effect; a created model can
                // still be unchecked, since the value is forced to Unchecked either way.
                if (((milavanModelBase)modelList.Items[e.Index]).Created) e.NewValue = CheckState.Unchecked;
            };
            ok.Click += (s, e) =>
            {
                milavanModels = modelList.CheckedItems.Cast<milavanModelBase>().ToList();
                mCreateModel = createCheck.Checked;
            };
        }

        public EBDEnum.CivilTypes CivilType { get; private set; }

        public abstract IMatchLifetime CommandAddIn { get; }

        public virtual void InitalizeModels()
        {
        }

        public virtual void InitalizeTitle()
        {
        }

        protected override void OnLoad(EventArgs e)
        {
            InitalizeModels();
            InitalizeTitle();
            // Added after both hooks run, so models set in InitalizeModels appear; later changes
            // to mModelBases are not shown.
            modelList.Items.AddRange(mModelBases.ToArray());
            base.OnLoad(e);
        }
    }
}
