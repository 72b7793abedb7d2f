using System.Collections.Generic;
using System.Windows.Forms;
using Bentley.ResourceManagement;
using milavan.BIMDesign.Core;
using milavan.BIMDesign.Model;
using milavan.BIMDesign.UI;

namespace milavan.BIMDesign.XH
{
    public class CreateModelsForm<TModel> : CreateModelFileForm<TModel>
        where TModel : milavanModelBase, new()
    {

        public CreateModelsForm(EBDEnum.CivilTypes civilType)
            : base(civilType)
        { 
        
        }
        public override IMatchLifetime CommandAddIn
        {
            get { return AddIn.Addin; }
        }

        public override void InitalizeModels()
        {
            EBDEnum.CivilTypes civilType = this.CivilType;
            switch (civilType)
            {
                case EBDEnum.CivilTypes.RailSignalUnit:
                    this.Text = "创建信号文件";
                    break;
           
            }
        }

        public override void InitalizeTitle()
        {
            // ActiveRailPoint must be set before this runs, because it is dereferenced here with
            // no null check.
            mModelBases = mModelBase.GetModelBases(ProjectManager.Instance.ActiveRailPointCode);
            List<NavFileObject> rs = ProjectManager.Instance.ActiveRailPoint.GetNavFileObjectFromCivilType(CivilType);
            if(rs != null && rs.Count>0)
            {
                  //遍历找到已生成文件在图纸管理清单里匹配，将已生成的保证为不可选状态
                foreach (var item in mModelBases)
                {
                   NavFileObject nav= rs.Find(arg => arg.milavanCode == item.milavanCode);
                   // Created is set to true when an entry in the file list matches, so only files
                   // not yet generated stay selectable. When the list is empty the flags keep
                   // their earlier values.
                   item.Created = nav != null;
                }
                
            }          
        }
    }
}
