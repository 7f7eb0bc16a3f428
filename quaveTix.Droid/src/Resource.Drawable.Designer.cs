#pragma warning disable 1591

namespace quaveTix.Droid {
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.0.93")]
	public partial class Resource {
		public partial class Drawable {
			
			public const int abc_ab_share_pack_mtrl_alpha = 2131165224;
			
			public const int abc_action_bar_item_background_material = 2131165225;
			
			public const int abc_btn_borderless_material = 2131165226;
			
			public const int abc_btn_check_material = 2131165227;
			
			public const int abc_btn_check_material_anim = 2131165228;
			
			public const int abc_btn_check_to_on_mtrl_000 = 2131165229;
			
			public const int abc_btn_check_to_on_mtrl_015 = 2131165230;
			
			public const int abc_btn_colored_material = 2131165231;
			
			public const int abc_btn_default_mtrl_shape = 2131165232;
			
			public const int abc_btn_radio_material = 2131165233;
			
			public const int abc_btn_radio_material_anim = 2131165234;
			
			public const int abc_btn_radio_to_on_mtrl_000 = 2131165235;
			
			public const int abc_btn_radio_to_on_mtrl_015 = 2131165236;
			
			public const int abc_btn_switch_to_on_mtrl_00001 = 2131165237;
			
			public const int abc_btn_switch_to_on_mtrl_00012 = 2131165238;
			
			public const int abc_cab_background_internal_bg = 2131165239;
			
			public const int abc_cab_background_top_material = 2131165240;
			
			public const int abc_cab_background_top_mtrl_alpha = 2131165241;
			
			public const int abc_control_background_material = 2131165242;
			
			public const int abc_dialog_material_background = 2131165243;
			
			public const int abc_edit_text_material = 2131165244;
			
			public const int abc_ic_ab_back_material = 2131165245;
			
			public const int abc_ic_arrow_drop_right_black_24dp = 2131165246;
			
			public const int abc_ic_clear_material = 2131165247;
			
			public const int abc_ic_commit_search_api_mtrl_alpha = 2131165248;
			
			public const int abc_ic_go_search_api_material = 2131165249;
			
			public const int abc_ic_menu_copy_mtrl_am_alpha = 2131165250;
			
			public const int abc_ic_menu_cut_mtrl_alpha = 2131165251;
			
			public const int abc_ic_menu_overflow_material = 2131165252;
			
			public const int abc_ic_menu_paste_mtrl_am_alpha = 2131165253;
			
			public const int abc_ic_menu_selectall_mtrl_alpha = 2131165254;
			
			public const int abc_ic_menu_share_mtrl_alpha = 2131165255;
			
			public const int abc_ic_search_api_material = 2131165256;
			
			public const int abc_ic_voice_search_api_material = 2131165257;
			
			public const int abc_item_background_holo_dark = 2131165258;
			
			public const int abc_item_background_holo_light = 2131165259;
			
			public const int abc_list_divider_material = 2131165260;
			
			public const int abc_list_divider_mtrl_alpha = 2131165261;
			
			public const int abc_list_focused_holo = 2131165262;
			
			public const int abc_list_longpressed_holo = 2131165263;
			
			public const int abc_list_pressed_holo_dark = 2131165264;
			
			public const int abc_list_pressed_holo_light = 2131165265;
			
			public const int abc_list_selector_background_transition_holo_dark = 2131165266;
			
			public const int abc_list_selector_background_transition_holo_light = 2131165267;
			
			public const int abc_list_selector_disabled_holo_dark = 2131165268;
			
			public const int abc_list_selector_disabled_holo_light = 2131165269;
			
			public const int abc_list_selector_holo_dark = 2131165270;
			
			public const int abc_list_selector_holo_light = 2131165271;
			
			public const int abc_menu_hardkey_panel_mtrl_mult = 2131165272;
			
			public const int abc_popup_background_mtrl_mult = 2131165273;
			
			public const int abc_ratingbar_indicator_material = 2131165274;
			
			public const int abc_ratingbar_material = 2131165275;
			
			public const int abc_ratingbar_small_material = 2131165276;
			
			public const int abc_scrubber_control_off_mtrl_alpha = 2131165277;
			
			public const int abc_scrubber_control_to_pressed_mtrl_000 = 2131165278;
			
			public const int abc_scrubber_control_to_pressed_mtrl_005 = 2131165279;
			
			public const int abc_scrubber_primary_mtrl_alpha = 2131165280;
			
			public const int abc_scrubber_track_mtrl_alpha = 2131165281;
			
			public const int abc_seekbar_thumb_material = 2131165282;
			
			public const int abc_seekbar_tick_mark_material = 2131165283;
			
			public const int abc_seekbar_track_material = 2131165284;
			
			public const int abc_spinner_mtrl_am_alpha = 2131165285;
			
			public const int abc_spinner_textfield_background_material = 2131165286;
			
			public const int abc_star_black_48dp = 2131165287;
			
			public const int abc_star_half_black_48dp = 2131165288;
			
			public const int abc_switch_thumb_material = 2131165289;
			
			public const int abc_switch_track_mtrl_alpha = 2131165290;
			
			public const int abc_tab_indicator_material = 2131165291;
			
			public const int abc_tab_indicator_mtrl_alpha = 2131165292;
			
			public const int abc_textfield_activated_mtrl_alpha = 2131165297;
			
			public const int abc_textfield_default_mtrl_alpha = 2131165298;
			
			public const int abc_textfield_search_activated_mtrl_alpha = 2131165299;
			
			public const int abc_textfield_search_default_mtrl_alpha = 2131165300;
			
			public const int abc_textfield_search_material = 2131165301;
			
			public const int abc_text_cursor_material = 2131165293;
			
			public const int abc_text_select_handle_left_mtrl = 2131165294;
			
			public const int abc_text_select_handle_middle_mtrl = 2131165295;
			
			public const int abc_text_select_handle_right_mtrl = 2131165296;
			
			public const int abc_vector_test = 2131165302;
			
			public const int actions = 2131165303;
			
			public const int avd_hide_password = 2131165304;
			
			public const int avd_show_password = 2131165305;
			
			public const int baseline_feedback_black_24 = 2131165306;
			
			public const int baseline_hourglass_empty_white_24 = 2131165307;
			
			public const int baseline_how_to_reg_white_24 = 2131165308;
			
			public const int baseline_link_black_24 = 2131165309;
			
			public const int baseline_pause_circle_outline_black_24 = 2131165310;
			
			public const int baseline_playlist_add_black_24 = 2131165312;
			
			public const int baseline_play_circle_outline_black_24 = 2131165311;
			
			public const int baseline_speaker_notes_white_24 = 2131165313;
			
			public const int btn_checkbox_checked_mtrl = 2131165314;
			
			public const int btn_checkbox_checked_to_unchecked_mtrl_animation = 2131165315;
			
			public const int btn_checkbox_unchecked_mtrl = 2131165316;
			
			public const int btn_checkbox_unchecked_to_checked_mtrl_animation = 2131165317;
			
			public const int btn_radio_off_mtrl = 2131165318;
			
			public const int btn_radio_off_to_on_mtrl_animation = 2131165319;
			
			public const int btn_radio_on_mtrl = 2131165320;
			
			public const int btn_radio_on_to_off_mtrl_animation = 2131165321;
			
			public const int cancel_circle = 2131165322;
			
			public const int changepass = 2131165323;
			
			public const int common_file = 2131165324;
			
			public const int common_full_open_on_phone = 2131165325;
			
			public const int common_google_signin_btn_icon_dark = 2131165326;
			
			public const int common_google_signin_btn_icon_dark_focused = 2131165327;
			
			public const int common_google_signin_btn_icon_dark_normal = 2131165328;
			
			public const int common_google_signin_btn_icon_dark_normal_background = 2131165329;
			
			public const int common_google_signin_btn_icon_disabled = 2131165330;
			
			public const int common_google_signin_btn_icon_light = 2131165331;
			
			public const int common_google_signin_btn_icon_light_focused = 2131165332;
			
			public const int common_google_signin_btn_icon_light_normal = 2131165333;
			
			public const int common_google_signin_btn_icon_light_normal_background = 2131165334;
			
			public const int common_google_signin_btn_text_dark = 2131165335;
			
			public const int common_google_signin_btn_text_dark_focused = 2131165336;
			
			public const int common_google_signin_btn_text_dark_normal = 2131165337;
			
			public const int common_google_signin_btn_text_dark_normal_background = 2131165338;
			
			public const int common_google_signin_btn_text_disabled = 2131165339;
			
			public const int common_google_signin_btn_text_light = 2131165340;
			
			public const int common_google_signin_btn_text_light_focused = 2131165341;
			
			public const int common_google_signin_btn_text_light_normal = 2131165342;
			
			public const int common_google_signin_btn_text_light_normal_background = 2131165343;
			
			public const int CSV_138x195px = 2131165344;
			
			public const int design_fab_background = 2131165345;
			
			public const int design_ic_visibility = 2131165346;
			
			public const int design_ic_visibility_off = 2131165347;
			
			public const int design_password_eye = 2131165348;
			
			public const int design_snackbar_background = 2131165349;
			
			public const int DOCX_138x195px = 2131165351;
			
			public const int DOC_138x195px = 2131165350;
			
			public const int ehsmanager = 2131165352;
			
			public const int filetypes_doc = 2131165353;
			
			public const int filetypes_docx = 2131165354;
			
			public const int filetypes_gif = 2131165355;
			
			public const int filetypes_jpg = 2131165356;
			
			public const int filetypes_pdf = 2131165357;
			
			public const int filetypes_png = 2131165358;
			
			public const int filetypes_txt = 2131165359;
			
			public const int filetypes_unknown = 2131165360;
			
			public const int filetypes_xls = 2131165361;
			
			public const int filetypes_xlsx = 2131165362;
			
			public const int glyphicons_000_glass = 2131165363;
			
			public const int glyphicons_001_leaf = 2131165364;
			
			public const int glyphicons_009_magic = 2131165365;
			
			public const int glyphicons_020_home = 2131165366;
			
			public const int glyphicons_027_search = 2131165367;
			
			public const int glyphicons_080_retweet = 2131165368;
			
			public const int glyphicons_196_circle_info = 2131165369;
			
			public const int glyphicons_224_chevron_right = 2131165370;
			
			public const int glyphicons_239_pin = 2131165371;
			
			public const int glyphicons_249_asterisk = 2131165372;
			
			public const int glyphicons_258_qrcode = 2131165373;
			
			public const int glyphicons_259_qrcode = 2131165374;
			
			public const int glyphicons_259_qrcode_white = 2131165375;
			
			public const int glyphicons_280_settings = 2131165376;
			
			public const int glyphicons_30_notes_2 = 2131165377;
			
			public const int glyphicons_320_filter = 2131165378;
			
			public const int glyphicons_387_log_out = 2131165379;
			
			public const int glyphicons_400_radar = 2131165380;
			
			public const int glyphicons_403_sorting = 2131165381;
			
			public const int googleg_disabled_color_18 = 2131165382;
			
			public const int googleg_standard_color_18 = 2131165383;
			
			public const int hamburguer_icon = 2131165384;
			
			public const int icon = 2131165736;
			
			public const int ic_accessibility_black_24dp = 2131165386;
			
			public const int ic_access_time_black_24dp = 2131165385;
			
			public const int ic_add_a_photo = 2131165387;
			
			public const int ic_add_a_photo_white_24dp = 2131165388;
			
			public const int ic_add_circle_outline_black_24dp = 2131165389;
			
			public const int ic_arrow_back_black_24 = 2131165390;
			
			public const int ic_arrow_down_24dp = 2131165391;
			
			public const int ic_arrow_upward_white = 2131165392;
			
			public const int ic_art_control_intervall = 2131165393;
			
			public const int ic_art_grau = 2131165394;
			
			public const int ic_art_intervall = 2131165395;
			
			public const int ic_art_ortsbaum = 2131165396;
			
			public const int ic_art_ortsbaum_farbig = 2131165397;
			
			public const int ic_art_ortsbaum_white = 2131165398;
			
			public const int ic_art_schnelluebersicht = 2131165399;
			
			public const int ic_art_schnelluebersicht_white = 2131165400;
			
			public const int ic_art_white = 2131165401;
			
			public const int ic_art_zieldatum = 2131165402;
			
			public const int ic_assignment_black = 2131165403;
			
			public const int ic_assignment_late_black = 2131165404;
			
			public const int ic_assignment_late_red = 2131165405;
			
			public const int ic_assignment_turned_in_black = 2131165406;
			
			public const int ic_assignment_turned_in_green = 2131165407;
			
			public const int ic_attachment_black = 2131165410;
			
			public const int ic_attach_file_black = 2131165408;
			
			public const int ic_attach_file_white = 2131165409;
			
			public const int ic_audiotrack_dark = 2131165411;
			
			public const int ic_audiotrack_light = 2131165412;
			
			public const int ic_bell = 2131165413;
			
			public const int ic_bemerkung_grau = 2131165414;
			
			public const int ic_beschreibung_grau = 2131165415;
			
			public const int ic_block_black = 2131165416;
			
			public const int ic_blur_on = 2131165417;
			
			public const int ic_business_center_black_24dp = 2131165418;
			
			public const int ic_cached_black_24dp = 2131165419;
			
			public const int ic_call_answer = 2131165420;
			
			public const int ic_call_answer_low = 2131165421;
			
			public const int ic_call_answer_video = 2131165422;
			
			public const int ic_call_answer_video_low = 2131165423;
			
			public const int ic_call_decline = 2131165424;
			
			public const int ic_call_decline_low = 2131165425;
			
			public const int ic_checked_checkbox = 2131165430;
			
			public const int ic_check_black = 2131165426;
			
			public const int ic_check_box_black_24dp = 2131165427;
			
			public const int ic_check_box_outline_blank_black_24dp = 2131165428;
			
			public const int ic_check_white_24dp = 2131165429;
			
			public const int ic_chevron_right = 2131165431;
			
			public const int ic_city = 2131165432;
			
			public const int ic_clear = 2131165433;
			
			public const int ic_clear_black_24 = 2131165434;
			
			public const int ic_clock_black_24dp = 2131165435;
			
			public const int ic_cloud_done_white = 2131165436;
			
			public const int ic_cloud_download_white_24dp = 2131165437;
			
			public const int ic_cloud_off_white_24dp = 2131165438;
			
			public const int ic_cloud_queue_white_24dp = 2131165439;
			
			public const int ic_declined = 2131165440;
			
			public const int ic_delete_forever_black_24dp = 2131165441;
			
			public const int ic_delete_forever_white_24dp = 2131165442;
			
			public const int ic_details = 2131165443;
			
			public const int ic_dialog_close_dark = 2131165444;
			
			public const int ic_dialog_close_light = 2131165445;
			
			public const int ic_done = 2131165446;
			
			public const int ic_done_yellow = 2131165447;
			
			public const int ic_download_photo = 2131165448;
			
			public const int ic_durchfuehrungsd_grau = 2131165450;
			
			public const int ic_durchf_grau = 2131165449;
			
			public const int ic_earphone_gray = 2131165451;
			
			public const int ic_edit_black_24dp = 2131165452;
			
			public const int ic_expand_less = 2131165453;
			
			public const int ic_expand_less_white = 2131165454;
			
			public const int ic_expand_more = 2131165455;
			
			public const int ic_expand_more_white = 2131165456;
			
			public const int ic_Fenster_schliessen = 2131165457;
			
			public const int ic_Fenster_schliessen_white = 2131165458;
			
			public const int ic_file_download_black = 2131165459;
			
			public const int ic_file_download_white_24dp = 2131165460;
			
			public const int ic_filter_list = 2131165461;
			
			public const int ic_filter_list_white = 2131165462;
			
			public const int ic_first_page_white_24dp = 2131165463;
			
			public const int ic_folder_open_black = 2131165464;
			
			public const int ic_format_align_center_white_24dp = 2131165465;
			
			public const int ic_format_align_justify_white_24dp = 2131165466;
			
			public const int ic_fortschritt_grau = 2131165467;
			
			public const int ic_gender = 2131165468;
			
			public const int ic_geschaetzte_kosten = 2131165469;
			
			public const int ic_group_collapse_00 = 2131165470;
			
			public const int ic_group_collapse_01 = 2131165471;
			
			public const int ic_group_collapse_02 = 2131165472;
			
			public const int ic_group_collapse_03 = 2131165473;
			
			public const int ic_group_collapse_04 = 2131165474;
			
			public const int ic_group_collapse_05 = 2131165475;
			
			public const int ic_group_collapse_06 = 2131165476;
			
			public const int ic_group_collapse_07 = 2131165477;
			
			public const int ic_group_collapse_08 = 2131165478;
			
			public const int ic_group_collapse_09 = 2131165479;
			
			public const int ic_group_collapse_10 = 2131165480;
			
			public const int ic_group_collapse_11 = 2131165481;
			
			public const int ic_group_collapse_12 = 2131165482;
			
			public const int ic_group_collapse_13 = 2131165483;
			
			public const int ic_group_collapse_14 = 2131165484;
			
			public const int ic_group_collapse_15 = 2131165485;
			
			public const int ic_group_expand_00 = 2131165486;
			
			public const int ic_group_expand_01 = 2131165487;
			
			public const int ic_group_expand_02 = 2131165488;
			
			public const int ic_group_expand_03 = 2131165489;
			
			public const int ic_group_expand_04 = 2131165490;
			
			public const int ic_group_expand_05 = 2131165491;
			
			public const int ic_group_expand_06 = 2131165492;
			
			public const int ic_group_expand_07 = 2131165493;
			
			public const int ic_group_expand_08 = 2131165494;
			
			public const int ic_group_expand_09 = 2131165495;
			
			public const int ic_group_expand_10 = 2131165496;
			
			public const int ic_group_expand_11 = 2131165497;
			
			public const int ic_group_expand_12 = 2131165498;
			
			public const int ic_group_expand_13 = 2131165499;
			
			public const int ic_group_expand_14 = 2131165500;
			
			public const int ic_group_expand_15 = 2131165501;
			
			public const int ic_highlight_off_black_36dp = 2131165502;
			
			public const int ic_house = 2131165503;
			
			public const int ic_icon_art_grau = 2131165504;
			
			public const int ic_info_outline_black_24dp = 2131165505;
			
			public const int ic_initiator_grau = 2131165506;
			
			public const int ic_keyboard_arrow_right_black = 2131165507;
			
			public const int ic_keyboard_black_24dp = 2131165508;
			
			public const int ic_kontrolldatum_grau = 2131165509;
			
			public const int ic_kontrolle_grau = 2131165510;
			
			public const int ic_launcher = 2131165511;
			
			public const int ic_list = 2131165512;
			
			public const int ic_m3_chip_check = 2131165513;
			
			public const int ic_m3_chip_checked_circle = 2131165514;
			
			public const int ic_m3_chip_close = 2131165515;
			
			public const int ic_media_pause_dark = 2131165516;
			
			public const int ic_media_pause_light = 2131165517;
			
			public const int ic_media_play_dark = 2131165518;
			
			public const int ic_media_play_light = 2131165519;
			
			public const int ic_media_stop_dark = 2131165520;
			
			public const int ic_media_stop_light = 2131165521;
			
			public const int ic_medic = 2131165522;
			
			public const int ic_modul_abfall = 2131165523;
			
			public const int ic_modul_arbmed = 2131165524;
			
			public const int ic_modul_cockpit = 2131165525;
			
			public const int ic_modul_fremdfirmen = 2131165526;
			
			public const int ic_modul_gbu = 2131165527;
			
			public const int ic_modul_gefahrstoffe = 2131165528;
			
			public const int ic_modul_ideenm = 2131165529;
			
			public const int ic_modul_massnahmenv = 2131165530;
			
			public const int ic_modul_oeko = 2131165531;
			
			public const int ic_modul_pruefbuch = 2131165532;
			
			public const int ic_modul_rechtsdatenbank = 2131165533;
			
			public const int ic_modul_umfrage = 2131165534;
			
			public const int ic_modul_umwelt = 2131165535;
			
			public const int ic_modul_unterweisung = 2131165536;
			
			public const int ic_modul_verbandbuch = 2131165537;
			
			public const int ic_modul_vorfall = 2131165538;
			
			public const int ic_mr_button_connected_00_dark = 2131165539;
			
			public const int ic_mr_button_connected_00_light = 2131165540;
			
			public const int ic_mr_button_connected_01_dark = 2131165541;
			
			public const int ic_mr_button_connected_01_light = 2131165542;
			
			public const int ic_mr_button_connected_02_dark = 2131165543;
			
			public const int ic_mr_button_connected_02_light = 2131165544;
			
			public const int ic_mr_button_connected_03_dark = 2131165545;
			
			public const int ic_mr_button_connected_03_light = 2131165546;
			
			public const int ic_mr_button_connected_04_dark = 2131165547;
			
			public const int ic_mr_button_connected_04_light = 2131165548;
			
			public const int ic_mr_button_connected_05_dark = 2131165549;
			
			public const int ic_mr_button_connected_05_light = 2131165550;
			
			public const int ic_mr_button_connected_06_dark = 2131165551;
			
			public const int ic_mr_button_connected_06_light = 2131165552;
			
			public const int ic_mr_button_connected_07_dark = 2131165553;
			
			public const int ic_mr_button_connected_07_light = 2131165554;
			
			public const int ic_mr_button_connected_08_dark = 2131165555;
			
			public const int ic_mr_button_connected_08_light = 2131165556;
			
			public const int ic_mr_button_connected_09_dark = 2131165557;
			
			public const int ic_mr_button_connected_09_light = 2131165558;
			
			public const int ic_mr_button_connected_10_dark = 2131165559;
			
			public const int ic_mr_button_connected_10_light = 2131165560;
			
			public const int ic_mr_button_connected_11_dark = 2131165561;
			
			public const int ic_mr_button_connected_11_light = 2131165562;
			
			public const int ic_mr_button_connected_12_dark = 2131165563;
			
			public const int ic_mr_button_connected_12_light = 2131165564;
			
			public const int ic_mr_button_connected_13_dark = 2131165565;
			
			public const int ic_mr_button_connected_13_light = 2131165566;
			
			public const int ic_mr_button_connected_14_dark = 2131165567;
			
			public const int ic_mr_button_connected_14_light = 2131165568;
			
			public const int ic_mr_button_connected_15_dark = 2131165569;
			
			public const int ic_mr_button_connected_15_light = 2131165570;
			
			public const int ic_mr_button_connected_16_dark = 2131165571;
			
			public const int ic_mr_button_connected_16_light = 2131165572;
			
			public const int ic_mr_button_connected_17_dark = 2131165573;
			
			public const int ic_mr_button_connected_17_light = 2131165574;
			
			public const int ic_mr_button_connected_18_dark = 2131165575;
			
			public const int ic_mr_button_connected_18_light = 2131165576;
			
			public const int ic_mr_button_connected_19_dark = 2131165577;
			
			public const int ic_mr_button_connected_19_light = 2131165578;
			
			public const int ic_mr_button_connected_20_dark = 2131165579;
			
			public const int ic_mr_button_connected_20_light = 2131165580;
			
			public const int ic_mr_button_connected_21_dark = 2131165581;
			
			public const int ic_mr_button_connected_21_light = 2131165582;
			
			public const int ic_mr_button_connected_22_dark = 2131165583;
			
			public const int ic_mr_button_connected_22_light = 2131165584;
			
			public const int ic_mr_button_connected_23_dark = 2131165585;
			
			public const int ic_mr_button_connected_23_light = 2131165586;
			
			public const int ic_mr_button_connected_24_dark = 2131165587;
			
			public const int ic_mr_button_connected_24_light = 2131165588;
			
			public const int ic_mr_button_connected_25_dark = 2131165589;
			
			public const int ic_mr_button_connected_25_light = 2131165590;
			
			public const int ic_mr_button_connected_26_dark = 2131165591;
			
			public const int ic_mr_button_connected_26_light = 2131165592;
			
			public const int ic_mr_button_connected_27_dark = 2131165593;
			
			public const int ic_mr_button_connected_27_light = 2131165594;
			
			public const int ic_mr_button_connected_28_dark = 2131165595;
			
			public const int ic_mr_button_connected_28_light = 2131165596;
			
			public const int ic_mr_button_connected_29_dark = 2131165597;
			
			public const int ic_mr_button_connected_29_light = 2131165598;
			
			public const int ic_mr_button_connected_30_dark = 2131165599;
			
			public const int ic_mr_button_connected_30_light = 2131165600;
			
			public const int ic_mr_button_connecting_00_dark = 2131165601;
			
			public const int ic_mr_button_connecting_00_light = 2131165602;
			
			public const int ic_mr_button_connecting_01_dark = 2131165603;
			
			public const int ic_mr_button_connecting_01_light = 2131165604;
			
			public const int ic_mr_button_connecting_02_dark = 2131165605;
			
			public const int ic_mr_button_connecting_02_light = 2131165606;
			
			public const int ic_mr_button_connecting_03_dark = 2131165607;
			
			public const int ic_mr_button_connecting_03_light = 2131165608;
			
			public const int ic_mr_button_connecting_04_dark = 2131165609;
			
			public const int ic_mr_button_connecting_04_light = 2131165610;
			
			public const int ic_mr_button_connecting_05_dark = 2131165611;
			
			public const int ic_mr_button_connecting_05_light = 2131165612;
			
			public const int ic_mr_button_connecting_06_dark = 2131165613;
			
			public const int ic_mr_button_connecting_06_light = 2131165614;
			
			public const int ic_mr_button_connecting_07_dark = 2131165615;
			
			public const int ic_mr_button_connecting_07_light = 2131165616;
			
			public const int ic_mr_button_connecting_08_dark = 2131165617;
			
			public const int ic_mr_button_connecting_08_light = 2131165618;
			
			public const int ic_mr_button_connecting_09_dark = 2131165619;
			
			public const int ic_mr_button_connecting_09_light = 2131165620;
			
			public const int ic_mr_button_connecting_10_dark = 2131165621;
			
			public const int ic_mr_button_connecting_10_light = 2131165622;
			
			public const int ic_mr_button_connecting_11_dark = 2131165623;
			
			public const int ic_mr_button_connecting_11_light = 2131165624;
			
			public const int ic_mr_button_connecting_12_dark = 2131165625;
			
			public const int ic_mr_button_connecting_12_light = 2131165626;
			
			public const int ic_mr_button_connecting_13_dark = 2131165627;
			
			public const int ic_mr_button_connecting_13_light = 2131165628;
			
			public const int ic_mr_button_connecting_14_dark = 2131165629;
			
			public const int ic_mr_button_connecting_14_light = 2131165630;
			
			public const int ic_mr_button_connecting_15_dark = 2131165631;
			
			public const int ic_mr_button_connecting_15_light = 2131165632;
			
			public const int ic_mr_button_connecting_16_dark = 2131165633;
			
			public const int ic_mr_button_connecting_16_light = 2131165634;
			
			public const int ic_mr_button_connecting_17_dark = 2131165635;
			
			public const int ic_mr_button_connecting_17_light = 2131165636;
			
			public const int ic_mr_button_connecting_18_dark = 2131165637;
			
			public const int ic_mr_button_connecting_18_light = 2131165638;
			
			public const int ic_mr_button_connecting_19_dark = 2131165639;
			
			public const int ic_mr_button_connecting_19_light = 2131165640;
			
			public const int ic_mr_button_connecting_20_dark = 2131165641;
			
			public const int ic_mr_button_connecting_20_light = 2131165642;
			
			public const int ic_mr_button_connecting_21_dark = 2131165643;
			
			public const int ic_mr_button_connecting_21_light = 2131165644;
			
			public const int ic_mr_button_connecting_22_dark = 2131165645;
			
			public const int ic_mr_button_connecting_22_light = 2131165646;
			
			public const int ic_mr_button_connecting_23_dark = 2131165647;
			
			public const int ic_mr_button_connecting_23_light = 2131165648;
			
			public const int ic_mr_button_connecting_24_dark = 2131165649;
			
			public const int ic_mr_button_connecting_24_light = 2131165650;
			
			public const int ic_mr_button_connecting_25_dark = 2131165651;
			
			public const int ic_mr_button_connecting_25_light = 2131165652;
			
			public const int ic_mr_button_connecting_26_dark = 2131165653;
			
			public const int ic_mr_button_connecting_26_light = 2131165654;
			
			public const int ic_mr_button_connecting_27_dark = 2131165655;
			
			public const int ic_mr_button_connecting_27_light = 2131165656;
			
			public const int ic_mr_button_connecting_28_dark = 2131165657;
			
			public const int ic_mr_button_connecting_28_light = 2131165658;
			
			public const int ic_mr_button_connecting_29_dark = 2131165659;
			
			public const int ic_mr_button_connecting_29_light = 2131165660;
			
			public const int ic_mr_button_connecting_30_dark = 2131165661;
			
			public const int ic_mr_button_connecting_30_light = 2131165662;
			
			public const int ic_mr_button_disabled_dark = 2131165663;
			
			public const int ic_mr_button_disabled_light = 2131165664;
			
			public const int ic_mr_button_disconnected_dark = 2131165665;
			
			public const int ic_mr_button_disconnected_light = 2131165666;
			
			public const int ic_mr_button_grey = 2131165667;
			
			public const int ic_mr_wifi_icon_dark = 2131165668;
			
			public const int ic_mr_wifi_icon_light = 2131165669;
			
			public const int ic_mtrl_checked_circle = 2131165670;
			
			public const int ic_mtrl_chip_checked_black = 2131165671;
			
			public const int ic_mtrl_chip_checked_circle = 2131165672;
			
			public const int ic_mtrl_chip_close_circle = 2131165673;
			
			public const int ic_navigate_before_black = 2131165674;
			
			public const int ic_navigate_before_white = 2131165675;
			
			public const int ic_navigate_next_black = 2131165676;
			
			public const int ic_not_synced = 2131165677;
			
			public const int ic_ort_grau = 2131165678;
			
			public const int ic_ort_white = 2131165679;
			
			public const int ic_pdf = 2131165680;
			
			public const int ic_photo_library_white_24dp = 2131165681;
			
			public const int ic_photo_missing = 2131165682;
			
			public const int ic_pin_drop = 2131165683;
			
			public const int ic_pin_drop_white = 2131165684;
			
			public const int ic_play_circle_outline_black = 2131165685;
			
			public const int ic_pruefergebnis_grau = 2131165686;
			
			public const int ic_qr_code = 2131165687;
			
			public const int ic_quickstart_white_24dp = 2131165688;
			
			public const int ic_replay = 2131165689;
			
			public const int ic_sam_menue = 2131165690;
			
			public const int ic_sam_menue_02 = 2131165691;
			
			public const int ic_sam_modulicon = 2131165692;
			
			public const int ic_sam_notification_small = 2131165693;
			
			public const int ic_school_black = 2131165694;
			
			public const int ic_search = 2131165695;
			
			public const int ic_search_black_24 = 2131165696;
			
			public const int ic_search_white = 2131165697;
			
			public const int ic_sentiment_dissatisfied_black_24dp = 2131165698;
			
			public const int ic_sentiment_satisfied_black_24dp = 2131165699;
			
			public const int ic_settings_white = 2131165700;
			
			public const int ic_settings_white_24dp = 2131165701;
			
			public const int ic_smiley_happy_grau = 2131165702;
			
			public const int ic_smiley_traurig_grau = 2131165703;
			
			public const int ic_sort = 2131165704;
			
			public const int ic_sort_black = 2131165705;
			
			public const int ic_sort_white = 2131165706;
			
			public const int ic_stat_ic_notification = 2131165707;
			
			public const int ic_status_abgebrochen = 2131165708;
			
			public const int ic_status_abgelaufen = 2131165709;
			
			public const int ic_status_erledigen = 2131165710;
			
			public const int ic_status_offen = 2131165711;
			
			public const int ic_status_start = 2131165712;
			
			public const int ic_status_zeitnah_erledigen = 2131165713;
			
			public const int ic_stop = 2131165714;
			
			public const int ic_subdirectory_arrow_right = 2131165715;
			
			public const int ic_sync_problem_black_24dp = 2131165716;
			
			public const int ic_tag_grau = 2131165717;
			
			public const int ic_timer_black_24dp = 2131165718;
			
			public const int ic_titel_grau = 2131165719;
			
			public const int ic_typ_grau = 2131165720;
			
			public const int ic_unchecked_checkbox = 2131165721;
			
			public const int ic_verantwortlich_grau = 2131165722;
			
			public const int ic_view_module_white_24dp = 2131165723;
			
			public const int ic_visibility_black_24dp = 2131165724;
			
			public const int ic_visibility_off_black_24dp = 2131165725;
			
			public const int ic_vol_mute = 2131165726;
			
			public const int ic_vol_type_speaker_dark = 2131165727;
			
			public const int ic_vol_type_speaker_group_dark = 2131165728;
			
			public const int ic_vol_type_speaker_group_light = 2131165729;
			
			public const int ic_vol_type_speaker_light = 2131165730;
			
			public const int ic_vol_type_tv_dark = 2131165731;
			
			public const int ic_vol_type_tv_light = 2131165732;
			
			public const int ic_vol_unmute = 2131165733;
			
			public const int ic_vorwarnzeit_grau = 2131165734;
			
			public const int ic_wifi_lock_white_24dp = 2131165735;
			
			public const int im_arm_back_left = 2131165737;
			
			public const int im_arm_back_right = 2131165738;
			
			public const int im_arm_front_left = 2131165739;
			
			public const int im_arm_front_right = 2131165740;
			
			public const int im_body_back = 2131165741;
			
			public const int im_body_front = 2131165742;
			
			public const int im_feet = 2131165743;
			
			public const int im_foot_left_foot = 2131165744;
			
			public const int im_foot_right_foot = 2131165745;
			
			public const int im_hands = 2131165748;
			
			public const int im_hand_left_hand = 2131165746;
			
			public const int im_hand_right_hand = 2131165747;
			
			public const int im_head_back = 2131165749;
			
			public const int im_head_front = 2131165750;
			
			public const int im_left = 2131165751;
			
			public const int im_leg_back_left = 2131165752;
			
			public const int im_leg_back_right = 2131165753;
			
			public const int im_leg_front_left = 2131165754;
			
			public const int im_leg_front_right = 2131165755;
			
			public const int im_right = 2131165756;
			
			public const int im_torso_back = 2131165757;
			
			public const int im_torso_front = 2131165758;
			
			public const int im_waist_back = 2131165759;
			
			public const int im_waist_front = 2131165760;
			
			public const int info_light = 2131165761;
			
			public const int inspection_maintenance_log = 2131165762;
			
			public const int left_128_128 = 2131165763;
			
			public const int login = 2131165764;
			
			public const int login_white_24 = 2131165765;
			
			public const int logo = 2131165766;
			
			public const int m3_appbar_background = 2131165767;
			
			public const int m3_avd_hide_password = 2131165768;
			
			public const int m3_avd_show_password = 2131165769;
			
			public const int m3_password_eye = 2131165770;
			
			public const int m3_popupmenu_background_overlay = 2131165771;
			
			public const int m3_radiobutton_ripple = 2131165772;
			
			public const int m3_selection_control_ripple = 2131165773;
			
			public const int m3_tabs_background = 2131165774;
			
			public const int m3_tabs_line_indicator = 2131165775;
			
			public const int m3_tabs_rounded_line_indicator = 2131165776;
			
			public const int m3_tabs_transparent_background = 2131165777;
			
			public const int material_cursor_drawable = 2131165778;
			
			public const int material_ic_calendar_black_24dp = 2131165779;
			
			public const int material_ic_clear_black_24dp = 2131165780;
			
			public const int material_ic_edit_black_24dp = 2131165781;
			
			public const int material_ic_keyboard_arrow_left_black_24dp = 2131165782;
			
			public const int material_ic_keyboard_arrow_next_black_24dp = 2131165783;
			
			public const int material_ic_keyboard_arrow_previous_black_24dp = 2131165784;
			
			public const int material_ic_keyboard_arrow_right_black_24dp = 2131165785;
			
			public const int material_ic_menu_arrow_down_black_24dp = 2131165786;
			
			public const int material_ic_menu_arrow_up_black_24dp = 2131165787;
			
			public const int measure_declined = 2131165788;
			
			public const int measure_done = 2131165789;
			
			public const int measure_open = 2131165790;
			
			public const int measure_overdue = 2131165791;
			
			public const int measure_warning = 2131165792;
			
			public const int module_action = 2131165793;
			
			public const int mr_button_connected_dark = 2131165794;
			
			public const int mr_button_connected_light = 2131165795;
			
			public const int mr_button_connecting_dark = 2131165796;
			
			public const int mr_button_connecting_light = 2131165797;
			
			public const int mr_button_dark = 2131165798;
			
			public const int mr_button_dark_static = 2131165799;
			
			public const int mr_button_light = 2131165800;
			
			public const int mr_button_light_static = 2131165801;
			
			public const int mr_cast_checkbox = 2131165802;
			
			public const int mr_cast_group_seekbar_track = 2131165803;
			
			public const int mr_cast_mute_button = 2131165804;
			
			public const int mr_cast_route_seekbar_track = 2131165805;
			
			public const int mr_cast_stop = 2131165806;
			
			public const int mr_cast_thumb = 2131165807;
			
			public const int mr_dialog_close_dark = 2131165808;
			
			public const int mr_dialog_close_light = 2131165809;
			
			public const int mr_dialog_material_background_dark = 2131165810;
			
			public const int mr_dialog_material_background_light = 2131165811;
			
			public const int mr_group_collapse = 2131165812;
			
			public const int mr_group_expand = 2131165813;
			
			public const int mr_media_pause_dark = 2131165814;
			
			public const int mr_media_pause_light = 2131165815;
			
			public const int mr_media_play_dark = 2131165816;
			
			public const int mr_media_play_light = 2131165817;
			
			public const int mr_media_stop_dark = 2131165818;
			
			public const int mr_media_stop_light = 2131165819;
			
			public const int mr_vol_type_audiotrack_dark = 2131165820;
			
			public const int mr_vol_type_audiotrack_light = 2131165821;
			
			public const int mr_wifi_icon_dark = 2131165822;
			
			public const int mr_wifi_icon_light = 2131165823;
			
			public const int mtrl_bottomsheet_drag_handle = 2131165824;
			
			public const int mtrl_checkbox_button = 2131165825;
			
			public const int mtrl_checkbox_button_checked_unchecked = 2131165826;
			
			public const int mtrl_checkbox_button_icon = 2131165827;
			
			public const int mtrl_checkbox_button_icon_checked_indeterminate = 2131165828;
			
			public const int mtrl_checkbox_button_icon_checked_unchecked = 2131165829;
			
			public const int mtrl_checkbox_button_icon_indeterminate_checked = 2131165830;
			
			public const int mtrl_checkbox_button_icon_indeterminate_unchecked = 2131165831;
			
			public const int mtrl_checkbox_button_icon_unchecked_checked = 2131165832;
			
			public const int mtrl_checkbox_button_icon_unchecked_indeterminate = 2131165833;
			
			public const int mtrl_checkbox_button_unchecked_checked = 2131165834;
			
			public const int mtrl_dialog_background = 2131165835;
			
			public const int mtrl_dropdown_arrow = 2131165836;
			
			public const int mtrl_ic_arrow_drop_down = 2131165837;
			
			public const int mtrl_ic_arrow_drop_up = 2131165838;
			
			public const int mtrl_ic_cancel = 2131165839;
			
			public const int mtrl_ic_check_mark = 2131165840;
			
			public const int mtrl_ic_checkbox_checked = 2131165841;
			
			public const int mtrl_ic_checkbox_unchecked = 2131165842;
			
			public const int mtrl_ic_error = 2131165843;
			
			public const int mtrl_ic_indeterminate = 2131165844;
			
			public const int mtrl_navigation_bar_item_background = 2131165845;
			
			public const int mtrl_popupmenu_background = 2131165846;
			
			public const int mtrl_popupmenu_background_overlay = 2131165847;
			
			public const int mtrl_switch_thumb = 2131165848;
			
			public const int mtrl_switch_thumb_checked = 2131165849;
			
			public const int mtrl_switch_thumb_checked_pressed = 2131165850;
			
			public const int mtrl_switch_thumb_checked_unchecked = 2131165851;
			
			public const int mtrl_switch_thumb_pressed = 2131165852;
			
			public const int mtrl_switch_thumb_pressed_checked = 2131165853;
			
			public const int mtrl_switch_thumb_pressed_unchecked = 2131165854;
			
			public const int mtrl_switch_thumb_unchecked = 2131165855;
			
			public const int mtrl_switch_thumb_unchecked_checked = 2131165856;
			
			public const int mtrl_switch_thumb_unchecked_pressed = 2131165857;
			
			public const int mtrl_switch_track = 2131165858;
			
			public const int mtrl_switch_track_decoration = 2131165859;
			
			public const int mtrl_tabs_default_indicator = 2131165860;
			
			public const int navigation_empty_icon = 2131165861;
			
			public const int notification_action_background = 2131165862;
			
			public const int notification_bg = 2131165863;
			
			public const int notification_bg_low = 2131165864;
			
			public const int notification_bg_low_normal = 2131165865;
			
			public const int notification_bg_low_pressed = 2131165866;
			
			public const int notification_bg_normal = 2131165867;
			
			public const int notification_bg_normal_pressed = 2131165868;
			
			public const int notification_icon_background = 2131165869;
			
			public const int notification_oversize_large_icon_bg = 2131165870;
			
			public const int notification_template_icon_bg = 2131165871;
			
			public const int notification_template_icon_low_bg = 2131165872;
			
			public const int notification_tile_bg = 2131165873;
			
			public const int notify_panel_notification_icon_bg = 2131165874;
			
			public const int outline_backspace_white_24 = 2131165875;
			
			public const int outline_block_black_24 = 2131165876;
			
			public const int outline_edit_calendar_white_24 = 2131165877;
			
			public const int outline_edit_calendar_white_48 = 2131165878;
			
			public const int outline_history_white_24 = 2131165879;
			
			public const int outline_language_white_24 = 2131165880;
			
			public const int outline_pageview_black_24 = 2131165881;
			
			public const int outline_share_white_24 = 2131165882;
			
			public const int outline_speaker_phone_black_24 = 2131165883;
			
			public const int overlay_menu_module_action = 2131165884;
			
			public const int overlay_menu_module_arbmed = 2131165885;
			
			public const int overlay_menu_module_cockpit = 2131165886;
			
			public const int overlay_menu_module_gatekeeper = 2131165887;
			
			public const int overlay_menu_module_gbu = 2131165888;
			
			public const int overlay_menu_module_gefstoff = 2131165889;
			
			public const int overlay_menu_module_ideenm = 2131165890;
			
			public const int overlay_menu_module_legal = 2131165891;
			
			public const int overlay_menu_module_oekoc = 2131165892;
			
			public const int overlay_menu_module_pruefbuch = 2131165893;
			
			public const int overlay_menu_module_termhilfe = 2131165894;
			
			public const int overlay_menu_module_umfragen = 2131165895;
			
			public const int overlay_menu_module_umwelt = 2131165896;
			
			public const int overlay_menu_module_verbandbuch = 2131165897;
			
			public const int overlay_menu_module_vorfaller = 2131165898;
			
			public const int password = 2131165899;
			
			public const int passwordLost_48 = 2131165900;
			
			public const int PCX_138x195px = 2131165901;
			
			public const int PDF_138x195px = 2131165902;
			
			public const int playstore_funktionsgrafik_1024x500 = 2131165903;
			
			public const int playstore_icon_512x512 = 2131165904;
			
			public const int PPT_138x195px = 2131165905;
			
			public const int PPTX_138x195px = 2131165906;
			
			public const int preference_list_divider_material = 2131165907;
			
			public const int qr_code = 2131165908;
			
			public const int quarter_circle_left_128_128 = 2131165909;
			
			public const int quarter_circle_right_128_128 = 2131165910;
			
			public const int quarter_sqaure_right_128_128 = 2131165911;
			
			public const int quarter_square_123_132 = 2131165912;
			
			public const int ra_directive = 2131165913;
			
			public const int ra_frequency = 2131165914;
			
			public const int ra_impact = 2131165915;
			
			public const int ra_probability = 2131165916;
			
			public const int ra_safety_data_sheets = 2131165917;
			
			public const int round_close_white_24 = 2131165918;
			
			public const int round_navigate_before_24 = 2131165919;
			
			public const int round_navigate_next_24 = 2131165920;
			
			public const int rounded_corner_bottom_right = 2131165921;
			
			public const int rounded_corner_top_right = 2131165922;
			
			public const int sam = 2131165923;
			
			public const int sam_brand_block = 2131165924;
			
			public const int sam_offline_android = 2131165925;
			
			public const int sam_online = 2131165926;
			
			public const int sam_online_android = 2131165927;
			
			public const int sam_product = 2131165928;
			
			public const int sam_product_Toolbar = 2131165929;
			
			public const int sammy_blue_hint = 2131165930;
			
			public const int sammy_green_rev1 = 2131165931;
			
			public const int sammy_happy = 2131165932;
			
			public const int sammy_top = 2131165933;
			
			public const int sammy_unhappy = 2131165934;
			
			public const int valbera = 2131165935;
			
			public const int segmented_control_background = 2131165936;
			
			public const int segmented_control_first_background = 2131165937;
			
			public const int segmented_control_last_background = 2131165938;
			
			public const int settings = 2131165939;
			
			public const int splash = 2131165940;
			
			public const int splash_landscape = 2131165941;
			
			public const int state_in_work = 2131165942;
			
			public const int termhilfe = 2131165943;
			
			public const int test_level_drawable = 2131165944;
			
			public const int tooltip_frame_dark = 2131165945;
			
			public const int tooltip_frame_light = 2131165946;
			
			public const int TXT_138x195px = 2131165947;
			
			public const int user = 2131165948;
			
			public const int web_138x195px = 2131165949;
			
			public const int white_gradient = 2131165950;
			
			public const int wizard_attachment = 2131165951;
			
			public const int wizard_clock = 2131165952;
			
			public const int wizard_eye = 2131165953;
			
			public const int wizard_medical_suitcase = 2131165954;
			
			public const int wizard_suitcase = 2131165955;
			
			public const int wizard_user = 2131165956;
			
			public const int XLS_138x195px = 2131165957;
			
			public const int XLSX_138x195px = 2131165958;
			
			public const int XML_138x195px = 2131165959;
			
			public const int xml_splash = 2131165960;
			
			public const int xml_splash_landscape = 2131165961;
			
			public const int ZIP_138x195px = 2131165962;
		}
	}
}
#pragma warning restore 1591
