/*
 * Record types for the signal discipline, each loading rows from one table filtered by a code and
 * mapping them through DbHelperSQLite.Fill's column-name rules. milavanModelBase is the common
 * shape the model-file dialog lists. SignalModel and section_eqiupment_model override
 * GetModelBases to return their rows as that base type, while the cell and cabinet classes return
 * lists of their own type. XHcellItemType carries the code, name and angle properties set on
 * signal elements.
 */
using System.Collections.Generic;
using System.Linq;
using Bentley.DgnPlatformNET.DgnEC;
using Bentley.DgnPlatformNET.Elements;
using KSJ.SDK.PlatformNET.ItemType;
using milavan.BIMDesign.DB;

namespace milavan.BIMDesign.Model
{
    /// <summary>
    /// 模型（一个模型一个文件）基类
    /// </summary>
    public class milavanModelBase
    {
        public string milavanCode { get; set; }
        public string milavanName { get; set; }

        /// <summary>
        /// 文件已生成
        /// </summary>
        public bool Created { get; set; }

        /// <summary>
        /// 工点的模型
        /// </summary>
        public virtual List<milavanModelBase> GetModelBases(string railPointCode)
        {
            // The base class has no table, so it yields an empty list.
            return new List<milavanModelBase>();
        }
    }

    /// <summary>
    /// 信号模型（signal_model）
    /// </summary>
    public class SignalModel : milavanModelBase
    {
        public override List<milavanModelBase> GetModelBases(string railPointCode)
        {
            // model_name is aliased to milavan_name so Fill maps it onto milavanName; Created is
            // not selected and stays false.
            var ds = DbHelperSQLite.Query("select milavan_code, model_name as milavan_name from signal_model where rail_point_code = @p0", railPointCode);
            return DbHelperSQLite.ToList<SignalModel>(ds).Cast<milavanModelBase>().ToList();
        }
    }

    /// <summary>
    /// 信号所（signal_cell）
    /// </summary>
    public class signal_cellModel
    {
        public string Cell_code { get; set; }
        public string Cell_name { get; set; }
        public string Route_code { get; set; }
        public string Cell_station { get; set; }
        public double Cell_offset_distance { get; set; }
        public string Site_area { get; set; }
        public int Door_side { get; set; }
        public string Door_type { get; set; }
        public double Altitude { get; set; }
        public double Relative_altitude { get; set; }
        public double Angle_with_route { get; set; }

        /// <summary>
        /// Uses no instance state, so any instance can serve as the loader.
        /// </summary>
        public List<signal_cellModel> Getsignal_cellModels(string railPointCode)
        {
            // Column names like cell_code match properties like Cell_code because Fill ignores
            // case and underscores.
            return DbHelperSQLite.ToList<signal_cellModel>(DbHelperSQLite.Query("select * from signal_cell where rail_point_code = @p0", railPointCode));
        }
    }

    /// <summary>
    /// 区间设备（section_eqiupment）
    /// </summary>
    public class section_eqiupment_model : milavanModelBase
    {
        public string route_code;
        public string equipment_no;
        public string equipment_station;
        public double equipment_offset_distance;
        public int equipment_orientation;
        public string equipment_model;
        public string base_code;
        public string base_model;
        public string box_no;
        public string box_type;
        public string box_model;
        public double box_offset_distance;
        public double box_equipment_distance;

        /// <summary>
        /// 沿线距离（放置时计算）
        /// </summary>
        public double Distance1;

        public override List<milavanModelBase> GetModelBases(string railPointCode)
        {
            // select * keeps every column; each one whose name matches a field after dropping
            // underscores and case is filled, e.g. equipment_no.
            var ds = DbHelperSQLite.Query("select * from section_eqiupment where rail_point_code = @p0", railPointCode);
            return DbHelperSQLite.ToList<section_eqiupment_model>(ds).Cast<milavanModelBase>().ToList();
        }

        /// <summary>
        /// 工点区间设备所在的线路编码
        /// </summary>
        public List<string> GetRouteCodes(string railPointCode)
        {
            var ds = DbHelperSQLite.Query("select distinct route_code from section_eqiupment where rail_point_code = @p0", railPointCode);
            // A NULL route_code becomes an empty string, because DBNull.Value.ToString() returns
            // "".
            return ds.Tables[0].Rows.Cast<System.Data.DataRow>().Select(r => r[0].ToString()).ToList();
        }
    }

    /// <summary>
    /// 室内机柜（signal_indoor_cabinet）
    /// </summary>
    public class SignalSectionIndoorModel
    {
        public string CellCode { get; set; }
        public string RoomNo { get; set; }
        public string CabinetNo { get; set; }
        public string CabinetModel { get; set; }
        /// <summary>
        /// The coordinates are non-nullable, so a NULL column leaves them at 0.
        /// </summary>
        public double CabinetX { get; set; }
        public double CabinetY { get; set; }
        public double CabinetZ { get; set; }

        /// <summary>
        /// 该信号文件的机柜
        /// </summary>
        public List<SignalSectionIndoorModel> GetCabinetModels(string fileCode)
        {
            // Filtered by file code, not by rail point.
            return DbHelperSQLite.ToList<SignalSectionIndoorModel>(DbHelperSQLite.Query("select * from signal_indoor_cabinet where file_code = @p0", fileCode));
        }
    }
}

namespace milavan.BIMDesign.ItemType
{
    /// <summary>
    /// 信号构件的 ItemType：编码、名称、角度
    /// </summary>
    public class XHcellItemType : KSJItemType
    {
        public XHcellItemType(Element element) : base(element)
        {
        }

        public XHcellItemType(IDgnECInstance instance) : base(instance)
        {
        }

        public string Code { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Angle is held as text, not as a number.
        /// </summary>
        public string Angle { get; set; }
    }
}
