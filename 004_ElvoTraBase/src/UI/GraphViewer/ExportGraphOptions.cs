/*
 * Holds the graph export settings, saved through ElvoTraSave attributes with each field keyed by a
 * fixed identifier and the class at Version 5, and some fields marked FirstVersion 2 to 5. The
 * defaults give a 150 mm wide image at 300 dpi with a width-to-height ratio of 3, which is 1771 x
 * 590 px.
 */
using System;
using ElvoTra.Base.Persistence;

namespace ElvoTra.Base.UI.GraphViewer
{
    [ElvoTraSave("25E37D7E-D60D-4780-AF21-7AC1B3E3BBDC", Version = 5)]
    public class ExportGraphOptions
    {
        [ElvoTraSave("74CA1A66-93D9-4E2E-A331-0868732947D4", FirstVersion = 4)]
        public bool ShowLegend;

        /// <summary>
        /// Width divided by height; Export limits it to the range 0.2 to 10.
        /// </summary>
        [ElvoTraSave("595FDBF9-AD3D-459A-9113-1F0167AD463F")]
        public double Ratio = 3;

        [ElvoTraSave("F91662F7-5602-4961-A8F7-E4AFA997AB56")]
        public double DPI = 300;   
        
        [ElvoTraSave("13E5C8B7-F2F5-4661-86B6-BB92EB8F6CE7")]
        public double WidthMillis = 150;    
        
        [ElvoTraSave("E9180D06-BFD8-4A88-BE09-2D87D1CD4EA1")]
        public double LineWidthMillis = 0.3;

        [ElvoTraSave("C3613EBF-9003-4CB0-B84B-8EB093A13ABE")]
        public bool UseAntiAliasing = true;

        [ElvoTraSave("5EA1415A-3625-47BA-9A74-4B4257F71CF2")]
        public double FontSizePt = 9;

        [ElvoTraSave("1AA58603-0469-47DE-B0A1-B8FF7937D54D", FirstVersion = 2)]
        public double LegendFontSizePt = 9;

        /// <summary>
        /// Read into GraphViewerVM when Export is constructed and written back whenever the legend
        /// moves.
        /// </summary>
        [ElvoTraSave("B17A3E77-1CED-4136-B0BD-9FA4259FA9DB", FirstVersion = 3)]
        public double LegendRelativePosX = 0.05;

        [ElvoTraSave("C4031ECB-123D-439A-9E58-2861DEF10C54", FirstVersion = 3)]
        public double LegendRelativePosY = 0.05;

        /// <summary>
        /// Matched against all names of each installed family, and the first name of the selected
        /// family is stored back.
        /// </summary>
        [ElvoTraSave("387BE062-7B28-4BF9-A469-D4415C6AE113")]
        public string FontFamilyString = "Verdana";

        [ElvoTraSave("38681506-F7E8-42DE-A2BE-ADD1D0F814D4")]
        public double AxisLineWidthMillis = 0.3;

        [ElvoTraSave("2ED81F82-957C-4F61-BA64-7537CC7A4C67", FirstVersion = 5)]
        public double WaterfallOffsetX = 0.5;

        [ElvoTraSave("E30CCA99-E6C7-4963-A3E8-BDA69B88DEC5", FirstVersion = 5)]
        public float WaterfallOffsetY = 1;

        [ElvoTraSave("E9B6E432-D75A-4CB2-BC67-EEB95A38E3CC", FirstVersion = 5)]
        public bool RemoveRayleighData = true;
    }
}
