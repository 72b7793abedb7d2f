create table rail_point (rail_point_code text primary key, rail_point_name text, project_code text, main_route_codes text);
create table route (route_code text primary key, route_name text, project_code text);
create table nav_file (rail_point_code text, civil_type integer, milavan_code text, file_path text);
create table signal_model (milavan_code text primary key, rail_point_code text, model_name text);
create table signal_cell (rail_point_code text, cell_code text, cell_name text, route_code text, cell_station text,
  cell_offset_distance double, site_area text, door_side integer, door_type text, altitude double, relative_altitude double, angle_with_route double);
create table signal_cell_set (cell_code text, set_no text, set_base text, set_model text, x double, y double, rotation double);
create table section_eqiupment (rail_point_code text, route_code text, equipment_no text, equipment_station text,
  equipment_offset_distance double, equipment_orientation integer, equipment_model text, base_code text, base_model text,
  box_no text, box_type text, box_model text, box_offset_distance double, box_equipment_distance double);
create table signal_indoor_cabinet (file_code text, cell_code text, room_no text, cabinet_no text, cabinet_model text,
  cabinet_x double, cabinet_y double, cabinet_z double);
create table signal_cable_section (cable_code text, rail_point_code text, route_name text, box_no_start text, box_no_end text, left_right integer);
create table signal_station_equipment (rail_point_code text, equipment_no text, route_code text, equipment_station text,
  offset_distance double, equipment_model text);
create table signal_circuit (rail_point_code text, circuit_no text, route_code text, circuit_station text,
  offset_distance double, circuit_model text);
