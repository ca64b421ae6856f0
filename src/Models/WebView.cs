/*
 * Declares a JSON-mapped model that carries an HTML fragment, along with two page templates that
 * can wrap such a fragment for display. Json.NET fills Html from an "html" key in the incoming
 * JSON. BaseHtml and BaseHtml2 are composite format strings with a single {0} slot, so a caller
 * passes one of them and the fragment to string.Format to get a full page. BaseHtml adds only the
 * html and body tags. BaseHtml2 also embeds an inline stylesheet for scoreboard, box score, popup
 * and chart markup. The model and the templates share no state, so the two steps can be used in
 * either order or separately.
 */
using System.Windows;
using Microsoft.Phone.Controls;
using System.Windows.Media.Animation;

using System.Linq;
using Microsoft.Phone.Shell;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Net.NetworkInformation;

namespace NORROVIO.ScoreCenter.Models
{
    using Newtonsoft.Json;

    /// <summary>
    /// The JsonObject attribute puts the class under Json.NET's object contract. That contract maps
    /// the public property by the name given in its JsonProperty attribute, not by its C# name.
    /// Both static template fields are outside the serialized shape, because Json.NET does not
    /// serialize static members.
    /// </summary>
    [JsonObject]
    public class WebView
    {
        /// <summary>
        /// The mapping is bound to the lowercase key "html", so renaming the C# property does not
        /// change what JSON it reads or writes. If the key is absent, the property keeps its
        /// default of null. Passing null as the format argument to string.Format yields an empty
        /// body rather than an error. The fragment is inserted into the template verbatim, with no
        /// escaping, so it is treated as live markup.
        /// </summary>
        [JsonProperty(PropertyName = "html")]
        public string Html { get; set; }

        /// <summary>
        /// Wraps a fragment in a bare page with no head or styles. For example,
        /// string.Format(BaseHtml, "&lt;p&gt;2-1&lt;/p&gt;") gives
        /// "&lt;html&gt;&lt;body&gt;&lt;p&gt;2-1&lt;/p&gt;&lt;/body&gt;&lt;/html&gt;". The field is
        /// static and public, so every caller shares the same value.
        /// </summary>
        public static string BaseHtml = "<html><body>{0}</body></html>";

        public static string BaseHtml2 = @"<html><head><style type=""text/css"">
/* -------------------------------------------------------------- 
  Resets default browser CSS.
-------------------------------------------------------------- */

html, body, div, span, object, iframe,
h1, h2, h3, h4, h5, h6, p, blockquote, pre,
a, abbr, acronym, address, code,
del, dfn, em, img, q, dl, dt, dd, ol, ul, li,
fieldset, form, label, legend,
table, caption, tbody, tfoot, thead, tr, th, td {{
    margin: 0;
    padding: 0;
    border: 0;
    font-weight: inherit;
    font-style: inherit;
    font-size: 100%;
    font-family: inherit;
    vertical-align: baseline;
	-webkit-touch-callout: none;
}}
body {{ 
    line-height: 1.5; 
	background-color: transparent;
}}
/* Tables still need 'cellspacing=""0""' in the markup. */
table {{ border-collapse: separate; border-spacing: 0; }}
caption, th, td {{ text-align: left; font-weight: normal; }}
table, td, th {{ vertical-align: top; }}
/* Remove possible quote marks ("") from <q>, <blockquote>. */
blockquote:before, blockquote:after, q:before, q:after {{ content: """"; }}
blockquote, q {{ quotes: "" ""; }}
/* Remove annoying border on linked images. */
a img {{ border: none; }}
/* -------------------------------------------------------------- 
  Scoreboard
-------------------------------------------------------------- */
.sc {{
    font: normal 15px ""Helvetica"";
    width: 290px;
    color: #fff;
    overflow: hidden;
}}
.sc .sc-favorite {{
    background-color: #7F7C82; 
}}
.sc-mlb .sc-favorite {{    background-color: #278EE5 !important; }}
.sc-nfl .sc-favorite {{    background-color: #339900 !important; }}
.sc-nba .sc-favorite {{     background-color: #E79800 !important; }}
.sc-wnba .sc-favorite, .sc-ncw .sc-favorite {{     background-color: #BB7A8A !important; }}
.sc-ncb .sc-favorite, .sc-ncf .sc-favorite {{     background-color: #F20000 !important; }}
.sc-auto .sc-favorite {{     background-color: #D57500 !important; }}
.sc-nhl .sc-favorite {{     background-color: #17B5ED !important; }}
.sc-golf .sc-favorite {{     background-color: #4CC769 !important; }}
.sc-tennis .sc-favorite {{     background-color: #D6B70D !important; }}
.sc-soccer .sc-favorite {{     background-color: #659DDC !important; }}
.sc-cricket .sc-favorite {{     background-color: #0A586B !important; }}
.sc-rugby .sc-favorite {{     background-color: #76BF00 !important; }}
.sc-status {{
    color: rgba(255,255,255,.5);
    text-transform: uppercase;
    font-weight: bold;
    font-size: 12px;
    padding: 4px 0 0 6px;
}}
.sc-network {{
    position: absolute;
	width: 130px;
    height: 10px;
    top: 6px;
    right: 6px;
    text-align: right;
    font-size: 12px;
    font-weight: bold;
    line-height:10px;
    text-transform:uppercase;
}}
.sc-game a {{
    /*position: absolute;
    top: 0;
    left: 0;
    z-index: 400;
    text-decoration: none;
    display: block;
    height: 100%;
    width: 100%;
    -webkit-tap-highlight-color: rgba(255,255,255,.3);
    -webkit-touch-callout: none;
    color: #fff;*/
	display: none;
}}
/* -------------------------------------------------------------- 
    Scoreboard headers
-------------------------------------------------------------- */
.sc h1, .sc h2 {{
    font-family: helvetica;
    padding: 4px 10px 4px 10px;
    clear: both;
}}
.sc h1 {{
    font-weight: bold;
    color: #fff;
    position: relative;
    font-size: 12px;
    text-transform: uppercase;
    background-color: rgba(0,0,0,.1);
    /* margin: 0px; */
	margin: 5px 0 0 0; /* robin change */
}}
.sc h2 {{
    color: #fff;
    position: relative;
    font-size: 12px;
    background-color: rgba(0,0,0,.05);
}}
/* -------------------------------------------------------------- 
  Standard table styles
-------------------------------------------------------------- */
table {{
   width: 100%;
}}
th,td {{
    -webkit-text-size-adjust: none;
}}
table thead th {{
    font: bold 12px ""Helvetica"";
    text-transform: uppercase;
    padding: 0 5px 5px 5px;
    color: rgba(255,255,255,.5);
}}
table thead td {{
    font: bold 12px ""Helvetica"";
    text-transform: uppercase;
    padding: 0 5px 5px 5px;
    color: rgba(255,255,255,.5);
    text-align: center;
}}
table tbody th {{
    font: bold 15px/1 ""Helvetica"";
    padding: 5px;
    text-transform: none;
    color: #fff;
    min-width: 10px;
}}
table tbody th span {{
    font-weight: normal;
}}
table tbody td {{
    font: normal 15px/1 ""Helvetica"";
    padding: 5px;
    text-align: center;
    color: #fff;
    min-width: 10px;
}}
table tbody td span.sup {{
    font-size: 11px;
    position: relative;
    top: -4px;
}}
table tbody td.sc-winner {{
    background: url('../images/icon_winner_arrow.png') no-repeat 8px right !important;
}}
table th:first-child, table td:first-child {{
    padding-left: 0;
    padding-right: 5px;
}}
table th:last-child, table td:last-child {{
    padding-left: 5px;
    padding-right: 0px;
}}
.sc-max-column-width {{
    max-width: 100%;
    white-space: nowrap;
    overflow: hidden;
	text-overflow:clip;
}}
table tbody + thead th, table tbody + thead td {{
    padding-top: 8px;
}}
/* -------------------------------------------------------------- 
  Fullwidth scoreboards
-------------------------------------------------------------- */
.sc-fullwidth .sc-game {{
    background: url('../images/sb_full_bg.png') top left no-repeat;
    position: relative;
    -webkit-border-radius: 4px;
    height: 70px;
    width: 270px;
    padding: 5px;
    margin: 5px;
}}
.sc-fullwidth .sc-game.sc-untappable {{
    background-image: url('../images/u_sb_full_bg.png') !important;
}}
.sc-fullwidth .sc-game-tall {{
    background-image: url('../images/sb_cric_bg.png') !important;
    height: 92px;
}}
.sc-fullwidth .sc-game-tall.sc-untappable {{
    background-image: url('../images/u_sb_cric_bg.png') !important;
}}
.series {{
	font-weight: normal;
    color: rgba(255,255,255,1);
}}
.record {{
    font-size: 12px;
	display: block;
	float: right;
	/*width: 50px;*/
	text-align: right;
}}
.sc-fullwidth  .sc-game .record {{
	color: rgba(255,255,255,1) !important;
	white-space: nowrap;
	float: right;
}}
.sc-fullwidth  .sc-game td.ranking {{
	padding-right: 0px !important; padding-left: 2px !important;
}}
/* -------------------------------------------------------------- 
  Box score
-------------------------------------------------------------- */
table.sc-boxscore {{
    width: 274px;
}}
.sc-popup table.sc-boxscore {{
    width: 294px;
}}
table.sc-boxscore th {{
    padding-bottom: 5px;
}}
table.sc-boxscore td {{
    width:10px;
}}
table.sc-boxscore tr th:first-child, table.sc-boxscore tr th:last-child {{
    width: 20px;
}}
table.sc-boxscore tr th:last-child, table.sc-boxscore tr td:last-child {{
    padding-right: 6px;
}}
.sc-popup table.sc-boxscore tr th:last-child, .sc-popup table.sc-boxscore tr td:last-child {{
    padding-right: 9px;
}}
.sc-popup table.sc-boxscore thead th, .sc-popup table.sc-boxscore thead td {{
    padding-top: 5px;
    padding-bottom: 0px;
}}
table.sc-boxscore .sc-network {{
    position: static;
    padding: 2px 0 7px 0;
    margin: 0;
}}
table.sc-boxscore .sc-status {{
    position: static;
    padding: 0 0 7px 0;
    margin: 0;
}}
.sc-popup .sc-boxscore tbody td.sc-winner {{
    background-position: 95% 8px !important;
}}

/* Overrides to make popup linescores look good - jdoe */
.sc-popup .sc-boxscore {{ width: 100% }}
.sc-popup .sc-boxscore td, .sc-popup .sc-boxscore th {{ 
	padding-left: 3px !important; 
	padding-right: 3px !important; 
}}
.sc-popup .sc-boxscore td:last-child, .sc-popup .sc-boxscore th:last-child {{ 
	padding-right: 6px !important; 
}} 


/* -------------------------------------------------------------- 
  Wide box score
-------------------------------------------------------------- */
table.sc-widebox {{
    width: 274px;
}}
table.sc-widebox .sc-network {{
    position: static;
    padding: 2px 0 7px 0;
    margin: 0;
}}
table.sc-widebox .sc-status {{
    position: static;
    padding: 0 0 7px 0;
    margin: 0;
}}
table.sc-widebox th {{
    padding-bottom: 5px;
    width: auto;
}}
table.sc-widebox td {{
    width:10px;
    width: auto;
    text-align: right;
}}
table.sc-widebox tr th:first-child, table.sc-widebox tr th:last-child {{
    width: 20px;
}}
table.sc-widebox tr th:last-child, table.sc-widebox tr td:last-child {{
    padding-right: 6px;
}}
.sc-popup table.sc-widebox {{
    width: 295px;
}}
.sc-popup table.sc-widebox thead th, .sc-popup table.sc-widebox thead td {{
    padding-top: 5px;
    padding-bottom: 0px;
}}
table.sc-widebox tfoot td {{
    text-align: left !important;
    font-size: 12px;
    padding-top: 3px;
    padding-left: 0 !important;
}}
/* -------------------------------------------------------------- 
  Event scoreboards
-------------------------------------------------------------- */
.sc-eventboard h3 {{
    font-weight: bold;
    font-size: 15px;
    padding: 0 5px;
    white-space: nowrap;
    overflow: hidden;  
}}
.sc-eventboard .sc-game {{
    background: url('../images/sb_fluid_top.png') top left no-repeat;
    position: relative;
    width: 280px;
    margin: 5px 5px 0 5px;
    -webkit-border-top-left-radius: 3px;
    -webkit-border-top-right-radius: 3px;
}}
.sc-eventboard .sc-game.sc-untappable {{
    background-image: url('../images/u_sb_fluid_top.png') !important;
}}
.sc-eventboard-game-shim {{
    margin: 0px 5px 10px 5px;
    height: 4px;
    -webkit-border-bottom-left-radius: 3px;
    -webkit-border-bottom-right-radius: 3px;
    background: url('../images/sb_fluid_bot.png') bottom left no-repeat;
}}
.sc-eventboard .sc-game-shim.sc-untappable {{
    background-image: url('../images/u_sb_fluid_bot.png') !important;
}}
.sc-eventboard .sc-game a {{
    padding-bottom: 4px;
}}
.sc-eventboard .sc-game .sc-header {{
    padding-top: 4px;
    height: 40px;
}}
.sc-eventboard .sc-game .sc-network {{
    top: 11px;
}}
.sc-eventboard .sc-game .sc-body {{
    padding: 10px 7px 5px 7px;
}}
.sc-eventboard .sc-game table th {{
    padding-bottom: 5px;
}}
.sc-eventboard .sc-game .sc-body p {{
    font-size: 12px;
    line-height: 15px;
}}
/* -------------------------------------------------------------- 
  Grid scoreboards
-------------------------------------------------------------- */
.sc-grid .sc-game {{
    background: url('../images/sb_grid_bg.png') no-repeat;
    position: relative;
    float: left;
    height: 80px;
    width: 135px;
    white-space: nowrap;
    -webkit-border-radius: 4px;
    margin: 5px;
    overflow: hidden;
}}
.sc-grid .sc-untappable {{
    background-image: url('../images/u_sb_grid_bg.png') !important;
}}
.sc-grid .sc-game table {{
    margin: 5px 0 0 5px;
    table-layout: fixed;
    width: 100%;
    padding-right: 6px;
}}
.sc-grid .sc-game th {{
    /*width: 77px;*/
    float: left;
    font-weight: bold;
    font-size: 15px;
    line-height: 25px;
    height: 25px;
    padding: 0 0 1px 0;
    white-space:nowrap;
    text-overflow:clip;
    overflow:hidden;
    vertical-align: bottom;
}}
.sc-grid .sc-game th img {{
    vertical-align: bottom;
    margin-right: 5px;
}}
/*.sc-grid .sc-game th span {{*/
.sc-game td span {{
    font-weight: normal;
    color: rgba(255,255,255,.5);
}}
.sc-grid .sc-game td {{
    height: 26px;
    /*width: 46px;*/
    float: right;
    padding: 0 6px 1px 0;
    height: 25px;
    line-height: 25px;
    font-size: 15px;
    font-weight: bold;
    text-align: right;
    vertical-align: bottom;
}}
.sc-grid .sc-game.sc-pre td {{
    line-height: 22px;
    font-size: 12px;
    font-weight: normal !important;
}}
.sc-grid.sc-soccer .sc-game th {{
    width: 83px;
}}
.sc-grid.sc-soccer .sc-game td {{
    width: 20px;
}}
/* -------------------------------------------------------------- 
  Scorecenter popup wrapper CSS 
-------------------------------------------------------------- */
.sc-popup {{
    position: relative;
    width: 308px;
    padding: 5px 0px 0px 4px;
    /*color: #fff;
    background-color: rgba(0,0,0,.3) !important;*/
}}
  .sc-popup-small {{ /*padding-top: 90px;*/ height: 371px;}}
  .sc-popup-large {{ /*padding-top: 53px;*/ height: 426px;}}
  
/*.sc-popup a.close {{
    position: absolute;
    display: block;
    height: 30px;
    width: 30px;
    top: 16px;
    right: 0px;
    z-index: 200;
    background: url('../images/x.png') top right no-repeat;
}}
.sc-popup-small a.close {{     top: 81px; }}
.sc-popup-large a.close {{     top: 26px; }}*/

.sc-popup-container {{
    position: relative;
   /* padding: 4px;*/
    width: 300px;
    -webkit-border-radius: 4px;
    margin: 0;
    overflow: hidden;
    z-index: 101;
}}
.sc-popup-small .sc-popup-container {{
    height: 246px;
    /*background: url('../images/popup_small.png') no-repeat;*/
}}
.sc-popup-large .sc-popup-container {{
    height: 344px;
    /*background: url('../images/popup_large.png') no-repeat;*/
}}
/*.sc-sport-background {{
    position: absolute;
    width: 300px;
    left: 10px; 
    z-index: 100;
}}
.sc-popup-small .sc-sport-background {{     height: 245px;     top: 95px; }}
.sc-popup-large .sc-sport-background {{     height: 343px;     top: 40px;}}*/

.gamecast  {{
    padding: 0;
    text-transform: none;
    -webkit-box-shadow: none;
    background-color: transparent;
    position: relative;
    z-index: 103;
}}  
.gamecast a {{
    display: block;
    font-size: 15px;
    font-weight: bold;
    padding: 16px 10px 13px 10px;
    color: #fff;
    text-decoration: none;
    background: url('../images/arrow_right_white.png') right 16px no-repeat;
}}  
.gamecast.mobileweb a {{
    padding: 20px 10px 9px 10px;
    background: 
        url('../images/norrovio_mobileweb.png') 10px 11px no-repeat,
        url('../images/arrow_right_white.png') right 16px no-repeat;
}}

.gamecastWrapper {{
    width: 100%;
}}

.alertButton {{
    float: left;
    padding: 2px 0px 0px 2px;
}}

/* -------------------------------------------------------------- 
  Sport-specific popup background colors
-------------------------------------------------------------- */
/*.sc-mlb.sc-popup .sc-sport-background {{ background-color: #005C9B; }}
.sc-nfl.sc-popup .sc-sport-background {{ background-color: #006600 !important; }}
.sc-nba.sc-popup .sc-sport-background {{ background-color: #B06300 !important; }}
.sc-wnba.sc-popup .sc-sport-background {{ background-color: #702E3E !important; }}
.sc-mcbb.sc-popup .sc-sport-background {{ background-color: #A70000 !important; }}
.sc-nascar.sc-popup .sc-sport-background {{ background-color: #A14C00 !important; }}
.sc-nhl.sc-popup .sc-sport-background {{ background-color: #0083A7 !important; }}
.sc-golf.sc-popup .sc-sport-background {{ background-color: #00761C !important; }}
.sc-tennis.sc-popup .sc-sport-background {{ background-color: #957E00 !important; }}
.sc-soccer.sc-popup .sc-sport-background {{ background-color: #2F5886 !important; }}
.sc-cricket.sc-popup .sc-sport-background {{ background-color: #005057 !important; }}
.sc-rugby.sc-popup .sc-sport-background {{ background-color: #3B691A !important; }}*/
/* -------------------------------------------------------------- 
  Popup headers CSS 
-------------------------------------------------------------- */
.sc-header {{
    font-family: helvetica;
    color: #fff;
    position: relative;
    padding: 0 5px;
    width: 268px;
    height: 70px;
    z-index: 110;
}}
.sc-popup-small .sc-header {{
    background: url('../images/popup_gloss_small.png') no-repeat;
}}
.sc-popup-large .sc-header {{
    background: url('../images/popup_gloss_large.png') no-repeat;
}}
.sc-popup-large-matchup .sc-header {{
    background: url('../images/popup_gloss_small.png') no-repeat;
}}
.sc-popup .sc-header {{
    width: 290px;
    height: 74px;
    border-bottom: 1px solid rgba(0,0,0,.30);
    -webkit-box-shadow: 0 1px 0 rgba(255,255,255,.1);
}}
.sc-popup-large .sc-header {{
    height: 45px;
}}
.sc-popup-large-matchup .sc-header {{
    height: 74px !important;
}}
.sc-header .sc-status {{
    color: rgba(255,255,255,0.5);
    text-transform: uppercase;
    font-weight: bold;
    font-size: 12px;
    padding: 5px 0 0 0;
}}
.sc-status .inprog {{
    color: rgba(255,255,255,1.0);
}}
.sc-popup .sc-status {{
    padding-top: 10px;
}}
.sc-header .sc-network {{
    top: 11px;
    width: inherit;
}}
.sc-header h3 {{
    padding: 0;
    margin-top: -3px;
    font-weight: bold;
    white-space: nowrap;
    overflow: hidden;   
}}
/* -------------------------------------------------------------- 
  Matchup header
-------------------------------------------------------------- */
table.sc-matchup {{
    padding-top: 7px;
}}
table.sc-matchup td {{
    text-align: center;
    padding-left: 0;
    padding-right: 0;
}}
table.sc-matchup td .sc-score {{
    font-size: 30px;
    font-weight: bold;
    line-height: 25px;
    margin-top: 7px;
    margin-bottom: 0px;
}}
.sc-post table.sc-matchup td .sc-score {{
    margin-top: -3px !important;
}}
table.sc-matchup td .sc-team {{
    font-size: 12px;
    line-height: 12px;
    margin-top: 4px;
    font-weight: bold;
    text-transform: uppercase;
}}
.sc-pre table.sc-matchup td .sc-team {{
    font-size: 12px;
    line-height: 15px;
    font-weight: bold;
    text-transform: uppercase;
    margin-top: 6px;
}}
table.sc-matchup tr td:nth-child(2) .sc-team {{
    padding-right: 4px;
    margin-right: -4px;
}}
table.sc-matchup tr td:nth-child(4) .sc-team {{
    padding-left: 4px;
    margin-left: -4px;
}}
table.sc-matchup tr td:nth-child(2) .sc-possession {{
    background: url('../images/nfl_possession.png') no-repeat 1px right !important;
}}
table.sc-matchup tr td:nth-child(4) .sc-possession {{
    background: url('../images/nfl_possession.png') no-repeat 1px left !important;
}}
table.sc-matchup td .sc-team span {{
    font-weight: normal;
    color: rgba(255,255,255,.5);
}}
table.sc-matchup td .sc-record {{
    font-size: 12px;
    margin-top: 1px;
	white-space: nowrap;
}}
table.sc-matchup td .sc-period {{
    font-size: 12px;
    margin-top: 7px;
    font-weight: bold;
    text-transform: uppercase;
}}
table.sc-matchup td .sc-timeleft {{
    font-size: 15px;
    margin-top: 6px;
    font-weight: bold;
    text-transform: uppercase;
}}
table.sc-matchup td .sc-period+.sc-timeleft {{
    margin-top: 2px;
}}
table.sc-matchup td .sc-final {{
    font-size: 12px;
    margin-top: 20px;
    font-weight: bold;
    text-transform: uppercase;
}}
.sc-post table.sc-matchup td .sc-final {{
    margin-top: 20px;
}}
table.sc-matchup td .sc-time {{
    font-size: 12px;
    margin-top: 3px;
    font-weight: bold;
    text-transform: uppercase;
}}
table.sc-matchup td .sc-date {{
    font-size: 12px;
    margin-top: 7px;
    font-weight: bold;
    text-transform: uppercase;
}}
table.sc-matchup td .sc-network {{
    position: static;
    font-size: 12px;
    font-weight: bold;
    margin-top: 4px;
    text-transform: uppercase;
    text-align: center;
    width: inherit;
    height: inherit;
}}
/* -------------------------------------------------------------- 
  Scorecenter popup body CSS 
-------------------------------------------------------------- */
.sc-popup-body {{
    font-family: helvetica;
    color: #fff;
    position: relative;
    width: 290px;
    padding: 0px 5px;
    z-index: 103;
    overflow: hidden;
    border-bottom: 1px solid rgba(0,0,0,.30);
    -webkit-box-shadow: 0 1px 0 rgba(255,255,255,.1);
}}
#scroller {{
    padding-bottom: 24px;
    -webkit-transform: translate(0, 0px);  
	/* padding-bottom: 60px; */
}}
.sc-popup-small .sc-popup-body {{    height: 160px;}}
.sc-popup-small.sc-popup-footer .sc-popup-body {{    height: 124px !important;}}

.sc-popup-large .sc-popup-body {{    height: 287px;}}
.sc-popup-large.sc-popup-footer .sc-popup-body {{    height: 251px !important;}}
.sc-popup-large-matchup.sc-popup-footer .sc-popup-body {{    height: 224px !important; }}

.sc-popup-body h3  {{
    font: bold 12px ""Helvetica"";
    margin-top: 4px;
    margin-bottom: 1px;
    text-transform: uppercase;
}}
.sc-popup-body h3:first-child  {{ 
    margin-bottom: 9px; 
}}
.sc-popup-body h3.std-spacing  {{ 
    margin-bottom: 1px; 
}}
.sc-popup-body h3.extra-spacing  {{ 
    margin-bottom: 8px; 
}}
.sc-popup-body h4 {{
    color: #fff;
    font-size: 15px;
    font-weight: bold;
}}
.sc-popup-body h4 span {{
    font-weight: normal;
}}
.sc-popup-body p  {{
    font: normal 12px ""Helvetica"";
    margin-bottom: 1em;
    line-height: 15px;
}}
/* -------------------------------------------------------------- 
  MLB large popups
-------------------------------------------------------------- */
.sc-popup-large-matchup .sc-header a, .sc-popup-large-matchup .sc-popup-body a {{
    text-decoration: none;
    color: #fc0;
}}
.sc-popup-large-matchup .sc-header {{
    border: 0;
    -webkit-box-shadow: none;
}}
.sc-popup-large-matchup .sc-popup-body-wrapper {{
    position: relative;
    top: 0;
    left: 0;
    z-index: 101;
    border-bottom: 1px solid rgba(255, 255, 255, 0.1) !important;
    background:
        url('../images/shadow-top.png') top left repeat-x,
        url('../images/shadow-bot.png') bottom left repeat-x;
}}
.sc-popup-large-matchup .sc-popup-body {{
    border: 0;
    -webkit-box-shadow: none;
    color: #fff;
    z-index: 102;
    position: relative;
    width: 300px;
    height: 256px;
    padding: 0 0;
    overflow: hidden;
	background-color: rgba(0,0,0,.15);
}}
.sc-popup-large-matchup .sc-popup-body h2, .sc-popup-large-matchup .sc-popup-body table, .sc-popup-large-matchup .sc-popup-body p {{
    padding-left: 5px;
}}
.sc-popup-large-matchup .sc-popup-body h2 {{
    background-color: rgba(0,0,0,.15);
    border-bottom: 1px solid rgba(0,0,0,.3);
    -webkit-box-shadow: 0 1px 0 rgba(255,255,255,.1);
    padding: 8px 5px 7px 5px;
    font-size: 12px;
    font-weight: bold;
}} 
.sc-popup-large-matchup .sc-popup-body h2.light {{
    background-color: transparent;
}}
.sc-popup-large-matchup .sc-popup-body h2 a {{
    display: block;
    height: 100%;
    padding-right: 15px;
    text-decoration: none;
    color: #fc0;
    background: url(../images/arrow_right_5x10_50.png)  50% right no-repeat;
}}

.sc-popup-large-matchup .sc-popup-body p {{
    padding-top: 5px;
    padding-bottom: 5px;
    margin: 0;
    padding-right: 5px;
    border-bottom: 1px solid rgba(0,0,0,.3);
    -webkit-box-shadow: 0 1px 0 rgba(255,255,255,.1);
}} 
.sc-popup-large-matchup .sc-popup-body table {{
    margin-top: 5px;
    width: 300px;
    padding-bottom: 5px;
    border-bottom: 1px solid rgba(0,0,0,.3);
    -webkit-box-shadow: 0 1px 0 rgba(255,255,255,.1);
}} 
.sc-popup-large-matchup .sc-popup-body table td {{}}
table.compact th {{
    text-align: left;
    font-size: 12px;
    font-weight: normal;
    white-space: nowrap;
}}
table.compact td {{
    text-align: left;
    font-size: 12px;
    width: 100%;
    white-space: nowrap;
}}
.up {{ text-transform: uppercase; }}
.center {{ text-align: center; }}
/* --  game situation with field graphic -- */
.mlb-situation {{
    position: relative;
    padding: 5px 5px 10px 5px;
    border-bottom: 1px solid rgba(0,0,0,.3);
    -webkit-box-shadow: 0 1px 0 rgba(255,255,255,.1);
}}
.mlb-situation table {{
    width: 235px !important;
    padding: 0 !important;
    border-bottom: 0 !important;
    -webkit-box-shadow: none !important;
}}
.mlb-situation table th {{
    font-size: 12px;
    white-space: normal;
    text-transform: uppercase;
    padding: 0 10px 0 0;
    line-height: 15px;
}}
.mlb-situation table td {{
    font-size: 12px;
    white-space: normal;
    text-align: left;
    padding: 0;
    line-height: 15px;
}}
.mlb-situation img {{
    position: absolute;
    top: 10px;
    right: 5px;
}}
/* --  Balls/Stikes/Outs -- */
.mlb-count {{
    text-align: center;
    font-weight: bold;
    font-size: 12px;
    padding: 9px 0 7px 0;
    border-bottom: 1px solid rgba(0,0,0,.3);
    -webkit-box-shadow: 0 1px 0 rgba(255,255,255,.1);
}}
.mlb-count ul {{
    display: inline;
    padding-right: 10px;
}}
.mlb-count li {{
    display: inline-block;
    height: 9px;
    width: 9px;
    margin-left: 2px;
    background: url('../images/mlb_count_none.png') no-repeat;
}}
.mlb-count li.strike, .mlb-count li.out  {{     background-image: url('../images/mlb_count_red.png'); }}
.mlb-count li.ball {{     background-image: url('../images/mlb_count_green.png'); }}
/* -------------------------------------------------------------- 
  Side-by-side table
-------------------------------------------------------------- */
table.sc-sidebyside thead th {{
    font: normal 12px/1 ""Helvetica"";
    padding: 0 0 2px 0;
    text-transform: none;
    color: #fff;
}}
table.sc-sidebyside thead td {{
    font: bold 12px/1 ""Helvetica"";
    text-transform: uppercase;
    padding-bottom: 2px;
    text-align: center;
}}
table.sc-sidebyside tbody th {{
    font: bold 12px/1 ""Helvetica"";
    text-transform: uppercase;
    vertical-align: top;
    padding: 4px 5px 0 0;
    text-align: left !important;
}}
table.sc-sidebyside tbody td {{
    font: normal 12px/1 ""Helvetica"";
    vertical-align: top;
    text-align: left;
    padding: 4px 5px 0 0;
}}
table.sc-sidebyside tbody th img {{
    position: relative;
    top: 1px;
    padding-right: 5px;
}}
/* -------------------------------------------------------------- 
Info table
-------------------------------------------------------------- */
table.sc-info thead th {{
    color: #fff;
    padding: 0 0 1px 0;
}}
table.sc-info tbody th {{
    font: bold 12px/1 ""Helvetica"";
    text-transform: uppercase;
    vertical-align: top;
    padding: 0;
    padding-right: 10px;
    padding-bottom: 0;
    line-height: 15px;
    white-space: nowrap;
}}
table.sc-info tbody td {{
    font: normal 12px/1 ""Helvetica"";
    vertical-align: top;
    text-align: left;
    padding: 0;
    line-height: 15px;
}}
/* -------------------------------------------------------------- 
  Chart table
-------------------------------------------------------------- */
table.sc-chart {{
    width: 289px;
}}
table.sc-chart th {{
    font: bold 12px/1 ""Helvetica"";
    text-transform: uppercase;
    line-height: 20px;
    padding-top: 2px;
    padding-top: 2px;
}}
table.sc-chart tbody td {{
    font: bold 12px/1 ""Helvetica"";
    text-transform: uppercase;
    text-align: left;
    position: relative !important;
    line-height: 20px;
    padding-top: 2px;
}}
table.sc-chart tr td div {{
    position: relative;
    padding-left: 3px;
    height: 20px;
}}
table.sc-chart tr td div div {{
    position: absolute;
    top: 0;
    left: 0;
    z-index: -1;
}}
table.sc-chart tr:nth-child(1) td div div {{     background-color: rgba(0,0,0,.5); }}
table.sc-chart tr:nth-child(2) td div div {{     background-color: rgba(255,255,255,.3); }}
table.sc-chart tfoot th {{
    padding-top: 0;
    padding-left: 5px;
    font-size: 9px;
}}
.sc-mlb      table.sc-chart tr:nth-child(3) td div div {{ background-color: rgba(39,142,229,.3); }}
.sc-nfl      table.sc-chart tr:nth-child(3) td div div {{ background-color: rgba(51,153,0,.3); }}
.sc-nba      table.sc-chart tr:nth-child(3) td div div {{ background-color: rgba(231,152,0,.3); }}
.sc-wnba     table.sc-chart tr:nth-child(3) td div div {{ background-color: rgba(187,122,138,.3); }}
.sc-mcbb     table.sc-chart tr:nth-child(3) td div div {{ background-color: rgba(242,0,0,.3); }}
.sc-nascar   table.sc-chart tr:nth-child(3) td div div {{ background-color: rgba(213,117,0,.3); }}
.sc-nhl      table.sc-chart tr:nth-child(3) td div div {{ background-color: rgba(23,181,237,1); }}
.sc-golf     table.sc-chart tr:nth-child(3) td div div {{ background-color: rgba(76,199,105,.3); }}
.sc-tennis   table.sc-chart tr:nth-child(3) td div div {{ background-color: rgba(214,183,13,.3); }}
.sc-soccer   table.sc-chart tr:nth-child(3) td div div {{ background-color: rgba(101,157,220,.3); }}
.sc-cricket  table.sc-chart tr:nth-child(3) td div div {{ background-color: rgba(36,125,133,.3); }}
.sc-rugby    table.sc-chart tr:nth-child(3) td div div {{ background-color: rgba(118,191,0,.3); }}

.sc {{padding-left:0px;margin-left:0px;margin-top:-5px;}}
            </style></head><body>{0}</body></html>";
    }
}
