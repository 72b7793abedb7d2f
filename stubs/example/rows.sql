insert into rail_point values ('RP01', '示例站', 'P01', 'R1,R2');
insert into route values ('R1', 'Ⅰ道', 'P01'), ('R2', 'Ⅱ道', 'P01'), ('R3', '3道', 'P01');
insert into nav_file values ('RP01', 1, 'XH01', 'projects\RP01\XH01.dgn');
insert into signal_model values ('XH01', 'RP01', '信号模型'), ('XH02', 'RP01', '信号中继站模型');
insert into signal_cell values ('RP01', 'C01', '信号中继站', 'R2', 'K0+500', 8, '20/15', 1, '', 9999, 0.5, 0);
insert into signal_cell_set values ('C01', '1', '信号.dgnlib\基础', '信号.dgnlib\信号楼', 5, 4, 0),
  ('C01', '2', '', '信号.dgnlib\机柜', 9999, 0, 0);
insert into section_eqiupment values
  ('RP01', 'R2', 'S1', 'K0+800', 4, 1, '信号.dgnlib\信号机', 'J1', '信号.dgnlib\基础', 'B1', 'XB', '信号.dgnlib\箱盒', -3, 2),
  ('RP01', 'R2', 'S2', 'K1+200', 4, 1, '信号.dgnlib\信号机', 'J2', '信号.dgnlib\基础', 'B2', 'XB', '信号.dgnlib\箱盒', -3, 2),
  ('RP01', 'R2', 'S3', 'K0+560', -4, 0, '信号.dgnlib\信号机', 'J3', '', 'B3', 'XB', '信号.dgnlib\箱盒', 3, 0);
insert into signal_indoor_cabinet values ('XH01', 'C01', 'R01', 'G01', '信号.dgnlib\机柜', 0.5, 0.5, 0),
  ('XH01', 'C01', 'R02', 'G02', '信号.dgnlib\机柜', 0.5, 0.5, 0);
insert into signal_cable_section values ('L01', 'RP01', 'Ⅱ道', 'B1', 'B2', 1), ('L02', 'RP01', '', 'B3', 'B1', 0);
insert into signal_station_equipment values ('RP01', 'Z1', 'R3', 'K0+600', 2, '信号.dgnlib\转辙机'),
  ('RP01', 'Z2', 'R2', 'K0+900', -2, '信号.dgnlib\转辙机');
insert into signal_circuit values ('RP01', 'D1', 'R2', 'K0+700', 0, '信号.dgnlib\扼流变压器'),
  ('RP01', 'D2', 'R3', 'K1+000', -1.5, '信号.dgnlib\扼流变压器');
