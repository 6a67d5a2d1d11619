using NORVOLOR.Interop.HDF.HDF5;
using System;
using System.Collections.Generic;

namespace NORVOLOR.Interop.HDF.H5NORVOLOR
{
    /// <summary>
    /// Represents an NORVOLOR analysis.
    /// </summary>
    public class Analysis
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Analysis"/> class.
        /// </summary>
        public Analysis(string groupName, AnalysisType type, int xcells, int ycells, float xstep, float ystep)
        {
            GroupName = groupName;
            Type = type;
            XCells = xcells;
            YCells = ycells;
            XStep = xstep;
            YStep = ystep;
        }

        /// <summary>
        /// Gets the name of the analysis group.
        /// </summary>
        public string GroupName { get; }

        /// <summary>
        /// Gets the analysis type.
        /// </summary>
        public AnalysisType Type { get; }

        /// <summary>
        /// Gets the analysis measurements cells on X-direction.
        /// </summary>
        public int XCells { get; }

        /// <summary>
        /// Gets the analysis measurements cells on Y-direction.
        /// </summary>
        public int YCells { get; }

        /// <summary>
        /// Gets the analysis measurements pixel step size on X-direction.
        /// </summary>
        public float XStep { get; }

        /// <summary>
        /// Gets the analysis measurements pixel step size on Y-direction.
        /// </summary>
        public float YStep { get; }

        /// <summary>
        /// Adds a new "/Header" group each time it is called, so calling it twice on the same group
        /// gives duplicate child entries. Units are stored as attributes on each dataset.
        /// </summary>
        internal HDF5Group PopulateHDF5Group(ref HDF5Group analysisGroup)
        {
            //Global header.
            var headerGroup = analysisGroup.AddGroup(@"/Header");

            // The enum is stored by its description text, and ReadGroups maps that text back;
            // changing a description makes files written earlier unreadable.
            headerGroup.AddDataset(@"/Analysis Type",
                new[] { EnumConverter.GetDescriptionFromEnumValue(this.Type) } );

            // Each header value is stored as a dataset with one element.
            headerGroup.AddDataset(@"/X Cells", new[] { this.XCells })
                .AddAttribute("Unit", "px");
            headerGroup.AddDataset(@"/Y Cells", new[] { this.YCells })
                .AddAttribute("Unit", "px");

            headerGroup.AddDataset(@"/X Step", new[] { this.XStep })
                .AddAttribute("Unit", "um");
            headerGroup.AddDataset(@"/Y Step", new[] { this.YStep })
                .AddAttribute("Unit", "um");
            
            return headerGroup;
        }

        internal static IReadOnlyList<Analysis> ReadGroups(long hdf5FileId, string analysesGroupPath)
        {
            //Get all analysis groups.
            IReadOnlyList<string> analyseLinkNames =
                HDF5Group.GetGroupLinksNames(hdf5FileId, analysesGroupPath);
            // An empty result and a missing group both return null, not an empty list.
            if(analyseLinkNames == null || analyseLinkNames.Count == 0)
            {
                return null;
            }

            var analyses = new List<Analysis>();
            foreach (var groupName in analyseLinkNames)
            {
                //Process all groups within, for attributes.
                var type = new string[1];
                var xcells = new int[1];
                var ycells = new int[1];
                var xstep = new float[1];
                var ystep = new float[1];
                // For example, a path "/Analyses" and a group "A1" give "/Analyses/A1/Header"; the
                // dataset names add their own leading slash.
                string headerGroupFullName = analysesGroupPath + "/" + groupName + "/" + "Header";
                bool dataSetOk = new HDF5Dataset(@"/Analysis Type", type).Read(hdf5FileId, headerGroupFullName);
                dataSetOk &= new HDF5Dataset(@"/X Cells", xcells).Read(hdf5FileId, headerGroupFullName);
                dataSetOk &= new HDF5Dataset(@"/Y Cells", ycells).Read(hdf5FileId, headerGroupFullName);
                dataSetOk &= new HDF5Dataset(@"/X Step", xstep).Read(hdf5FileId, headerGroupFullName);
                dataSetOk &= new HDF5Dataset(@"/Y Step", ystep).Read(hdf5FileId, headerGroupFullName);
                // An analysis with any header dataset that cannot be read is skipped without
                // error; the other analyses are still returned.
                if (!dataSetOk)
                {
                    continue;
                }

                var analysisType = EnumConverter.GetEnumValueFromDescription<AnalysisType>(type[0]);
                // The bare link name is stored as GroupName, not the full path.
                analyses.Add(new Analysis(groupName, analysisType, xcells[0], ycells[0], xstep[0], ystep[0]));
            }

            return analyses;
        }
    }
}
