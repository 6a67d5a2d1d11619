/*
 * Reads and writes a whole particle project. Loading first checks whether the stream is in the old
 * format and, if so, sends it to the old-version loader. Otherwise the current BinaryLoadSaver
 * reads a persistence tree, which is turned into a ParticleProjectTable and then into project
 * data. After either path, every spectrum caption is rebuilt from its particle's name. Saving runs
 * the same chain in reverse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ElvoTra.Base.Persistence.PersistenceBinary;
using System.IO;
using ElvoTra.Base.Persistence;
using Mat = OpenCvSharp.Mat;
using ElvoTra.ParticleScout.Data;


namespace ElvoTra.ParticleScout.Persistence
{
    using global::ElvoTra.Base;
    using global::ElvoTra.ParticleScout.Measurement;

    public static class ParticleProjectPersistence
    {
        public static readonly string ParticleScoutFileExtensionWithoutPoint = "witscout";

        public static IProjectData LoadProject(FileStream aStream)
        {
            var project = loadProjectInCorrectVersion(aStream);

            setAllSpectrumNames(project);

            return project;
        }

        private static IProjectData loadProjectInCorrectVersion(FileStream aStream)
        {
            if (BinaryLoadSaverVersion.IsOldVersion(aStream))
            {
                var PLSOV = new PersistenceLoadSave_OldVersion_1();
                return PLSOV.LoadProject(aStream);
            }
            else
            {
                var savedPartcileProject = createBinaryLoadSaver().Load(aStream);

                var particleProject = (Classes.ParticleProjectTable)PersistenceTreeToObject.TreeToObject(savedPartcileProject, TypeFactory.Instance);

                return particleProject.GetProjectData();
            }
        }

        /// <summary>
        /// Entries whose Spectrum is null are filtered out, and each remaining spectrum gets a
        /// caption derived from the name of the particle that owns it.
        /// </summary>
        private static void setAllSpectrumNames(IProjectData project)
        {
            project.ParticleList.ForEach(particle => particle.ParticleSpectrumList
                .Select( x => x.Spectrum).NotNull( ).ForEach( spectrum => spectrum.Caption = SpectrumHelper.CreateSpectrumNameFromParticleName( particle.Name ) ));
        }

        public static void SaveProject(FileStream aStream, IProjectData aProject)
        {
            var partcileProject = new Classes.ParticleProjectTable(aProject);
            // Listing Mat as a custom type makes images go to BinaryTypeSaverMat instead of being
            // broken into tree nodes.
            var savDesc = PersistenceObjectToTree.ObjectToTree(partcileProject, TypeFactory.Instance, new List<Type> { typeof(Mat) });
            var saver = createBinaryLoadSaver();
            saver.Save(savDesc, aStream);
        }

        /// <summary>
        /// Load and save share this factory so both use the same list of custom type savers.
        /// </summary>
        private static BinaryLoadSaver createBinaryLoadSaver()
        {
            return new BinaryLoadSaver(new List<IBinaryCustomTypeSaver>() { new BinaryTypeSaverMat() });
        }
    }
}
