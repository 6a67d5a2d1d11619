/*
 * Moves a UHTSEEPROMContents snapshot between a device and a JSON stream.
 * ReadEEPROMContentsFromUHTS gathers the defaults, optional encoder-disc data and
 * installed-grating records through an IUHTSSetup proxy. WriteEEPROMContentsToUHTS sends them back
 * and then refreshes calibrations. The stream methods serialize or deserialize the snapshot with
 * Json.NET, taking their stream from a provider delegate that is invoked once per call.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using ElvoTra.SpectrographService.Contracts;

namespace ElvoTra.SpectroscopyClient
{
    public static class UHTSEEPROMContentsToStream
    {
        public delegate Stream ReadableStreamProvider();

        public delegate Stream WritableStreamProvider();

        public static void StoreEEPROMContentsToStream(UHTSEEPROMContents eepromContents, WritableStreamProvider streamProvider, Action onSuccess = null, Action<string> onFailure = null)
        {
            // In both the null case and the not-writable case, onFailure gets a message and
            // nothing is written; exceptions thrown during serialization propagate and skip both
            // callbacks.
            var outputStream = streamProvider();
            if (outputStream == null)
            {
                if (onFailure != null)
                    onFailure("No destination file/stream.");
                return;
            }

            if (!outputStream.CanWrite)
            {
                if (onFailure != null)
                    onFailure("File/stream not writable.");
                return;
            }

            // Disposing the StreamWriter also closes the provided stream.
            using (StreamWriter streamWriter = new StreamWriter(outputStream)) 
            {
                using(JsonWriter jsonWriter = new JsonTextWriter(streamWriter))
                {
                    var serializer = new JsonSerializer();
                    serializer.Formatting = Formatting.Indented;
                    serializer.Serialize(jsonWriter, eepromContents);
                    // onSuccess runs before the writers are disposed, so buffered text reaches the
                    // stream only after it returns.
                    if (onSuccess != null)
                        onSuccess();
                }
            }
        }

        public static UHTSEEPROMContents ReadEEPROMContentsFromStream(ReadableStreamProvider streamProvider)
        {
            var inputStream = streamProvider();
            // A missing or unreadable stream yields null, with no message.
            if (inputStream == null)
                return null;

            if (!inputStream.CanRead)
                return null;

            // The provided stream is closed when the reader is disposed.
            using(var streamReader = new StreamReader(inputStream))
            {
                using(var jsonReader = new JsonTextReader(streamReader))
                {
                    var serializer = new JsonSerializer();
                    var loadedContents = serializer.Deserialize<UHTSEEPROMContents>(jsonReader);
                    return loadedContents;
                }
            }
        }

        public static async Task<UHTSEEPROMContents> ReadEEPROMContentsFromUHTS(IUHTSSetup setupProxy)
        {
            var mainDefaults = await setupProxy.GetUHTSDefaults();
            HarmonicDriveEncoderDiscProperties discProperties = null;
            // Disc properties are requested only when the defaults report a rotation encoder;
            // otherwise they stay null.
            if (mainDefaults.RotationEncoderInfo_OrNULL != null)
            {
                discProperties = await setupProxy.GetRotationEncoderDiscProperties_OrNULL();
            }

            var installedGratings = await ((ISpectrographInfo)setupProxy).GetInstalledGratings();
            // Cast throws InvalidCastException if any installed grating is not a UHTSGrating;
            // grating numbers are turned into memory indices before the EEPROM records are
            // requested.
            var gratingMemoryIndices = installedGratings.Cast<UHTSGrating>().Select(grating => UHTSGrating.InternalGratingIndexFromGratingNumber(grating.GratingNumber)).ToList();

            UHTSGratingEEPROMData[] gratingDatas = await setupProxy.GetGratingEEPROMDatas(gratingMemoryIndices);
            return new UHTSEEPROMContents(mainDefaults, discProperties, gratingDatas);
        }

        public static async Task WriteEEPROMContentsToUHTS(UHTSEEPROMContents eepromContents, IUHTSSetup setupProxy, ISpectrographCalibration calibrationProxy)
        {
            // false: the EEPROM is not erased before the defaults are written.
            await setupProxy.WriteUHTSDefaults(eepromContents.UhtsDefaults, false);
            if (eepromContents.EncoderDiscProperties != null)
            {
                await setupProxy.WriteRotationEncoderDiscProperties(eepromContents.EncoderDiscProperties);
            }

            await setupProxy.WriteGratingsList(eepromContents.GratingData.ToList());

            // Comes last so that the calibration side reloads only after the new grating records
            // have been written.
            await calibrationProxy.UpdateGratingCalibrationsFromCalibrationStore();
        }
    }
}
