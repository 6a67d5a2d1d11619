/*
 * Finds one device path among the interfaces of the class GUID given to the constructor and reads
 * a chosen set of its properties through the Windows SetupAPI. Callers register property names
 * first, then call ReadDeviceProperties with a device path. That GUID feeds both the device list
 * query and the interface enumeration. Names that map to no known key go into an unresolved list,
 * and values that are read go into a list of name, type and value.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ElvoTra.Base;

namespace ElvoTra.PInvoke.DeviceManagement
{
    public class SystemDevicesPropertyReader : IDevicePropertyReader
    {
        /// <summary>
        /// Property names with duplicates removed by List.Contains, which is case-sensitive, so
        /// "HardwareIds" and "hardwareids" are both kept even though key matching later ignores
        /// case.
        /// </summary>
        readonly List<string> PropertiesToRead;        
        /// <summary>
        /// Not readonly because the interop calls take this GUID by ref.
        /// </summary>
        private Guid SystemDeviceInterfaceIdToRead;

        public SystemDevicesPropertyReader(Guid DeviceInterfaceId)
        {
            this.SystemDeviceInterfaceIdToRead = DeviceInterfaceId;
            PropertiesToRead = new List<string>();
        }

        public void AddPropertyToRead(string aPropertyToRead)
        {
            if (!PropertiesToRead.Contains(aPropertyToRead))
            {
                PropertiesToRead.Add(aPropertyToRead);
            }
        }

        public void AddPropertiesToRead(List<string> aPropListToRead)
        {
            foreach (var p in aPropListToRead)
            {
                AddPropertyToRead(p);
            }
        }

        public DeviceProperties ReadDeviceProperties(string DeviceString)
        {
            List<Tuple<string, Type, object>> returnableList = new List<Tuple<string, Type, object>>();
            List<string> unresolvableList = new List<string>();
            // With nothing to read or no path, the method returns empty lists without opening a
            // device list.
            if (this.PropertiesToRead.Count == 0 || DeviceString == null || string.IsNullOrEmpty(DeviceString))
            {
                return new DeviceProperties(DeviceString, DeviceAccessType.SystemFile, returnableList, unresolvableList);
            }

            var DeviceInfoListHandle = WindowsDevices.SetupDiGetClassDevs(
                ref this.SystemDeviceInterfaceIdToRead,
                IntPtr.Zero,
                IntPtr.Zero,
                26u);

            // If the device list cannot be opened, the result is empty lists and no exception is
            // thrown.
            if (DeviceInfoListHandle.IsInvalid)
            {
                return new DeviceProperties(DeviceString, DeviceAccessType.SystemFile, returnableList, unresolvableList);
            }

            var DeviceInterfaceData = new SP_DEVICE_INTERFACE_DATA();
            bool success;
            uint index = 0;
            // The loop walks interfaces by index. It stops when enumeration runs out, when a
            // detail lookup fails, or after the first interface whose path equals DeviceString
            // ignoring case.
            do
            {
                success = WindowsDevices.SetupDiEnumDeviceInterfaces(DeviceInfoListHandle, null, ref this.SystemDeviceInterfaceIdToRead, index, DeviceInterfaceData);
                if (!success)
                {
                    break;
                }
                // The index is advanced before the detail call, so the next pass asks for the
                // following interface.
                ++index;
                SP_DEVINFO_DATA DevInfoData;
                string deviceInterfaceDetailData;

                success = WindowsDevices.SetupDiGetDeviceInterfaceDetail(DeviceInfoListHandle, DeviceInterfaceData, out deviceInterfaceDetailData, out DevInfoData);
                if (success && deviceInterfaceDetailData.EqualsIgnoreCase(DeviceString))
                {
                    foreach (var p in this.PropertiesToRead)
                    {
                        DEVPROPKEY devpropkey = null;
                        // Only "hardwareids" maps to a key; every other name is reported as
                        // unresolvable.
                        if (p.EqualsIgnoreCase("hardwareids"))
                        {
                            devpropkey = DevicePropertyKeys.DEVPKEY_Device_HardwareIds;
                        }

                        if (devpropkey == null)
                        {
                            unresolvableList.Add(p);
                            continue;
                        }

                        IntPtr propkeyPtr = IntPtr.Zero;
                        IntPtr propBufferPtr = IntPtr.Zero;
                        try
                        {
                            propkeyPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(DEVPROPKEY)));
                            Marshal.StructureToPtr(devpropkey, propkeyPtr, false);
                            // This first call passes a null buffer of size zero only to learn the
                            // size needed; its return value is not checked.
                            WindowsDevices.SetupDiGetDeviceProperty(DeviceInfoListHandle, DevInfoData, propkeyPtr, out var pPropType, IntPtr.Zero, 0, out var pPropBufferSize, 0);
                            propBufferPtr = Marshal.AllocHGlobal((int)pPropBufferSize);
                            // A property whose second read fails is added to neither list.
                            if (WindowsDevices.SetupDiGetDeviceProperty(DeviceInfoListHandle, DevInfoData, propkeyPtr, out pPropType, propBufferPtr, pPropBufferSize, out pPropBufferSize, 0))
                            {
                                object unmarshaledProperty = DevicePropertyResolver.GetDeviceProperty(propBufferPtr, pPropBufferSize, pPropType, out var propertyType);
                                returnableList.Add(new Tuple<string, Type, object>(p, propertyType, unmarshaledProperty));
                            }
                        }
                        finally
                        {
                            // Both pointers start as IntPtr.Zero, and freeing IntPtr.Zero does
                            // nothing, so this is harmless if an allocation never happened.
                            Marshal.FreeHGlobal(propBufferPtr);
                            Marshal.FreeHGlobal(propkeyPtr);
                        }
                    }
                    // Only the first matching interface is read; later ones are not examined.
                    break;
                }
            }
            while (success);
            // Also reached when no interface matched, which gives empty lists.
            return new DeviceProperties(DeviceString, DeviceAccessType.SystemFile, returnableList, unresolvableList);
        }
    }
}
