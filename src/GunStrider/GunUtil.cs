/*
 * Static helpers that aim a transform relative to a camera, force garbage collection and asset
 * unloading, and log to the console and a file. They also cache an S_Datasheet as an encoded file
 * under the persistent data path, and the load and save both use the same file name and
 * GunLocalDataSerializer.CipherKey.
 */
using System;

using UnityEngine;
using System.IO;
using System.Text;
using IxriVo;

namespace GunStrider {
    public class GunUtil {
        private const string CachedDatasheetFileName = "Datasheet.dat";

        public static void AlignToCamera(Transform cameraTm, Transform tm, float pullDist) {
            Vector3 dir = tm.position - cameraTm.position;
            Quaternion rot = Quaternion.LookRotation(dir, cameraTm.up);
            tm.rotation = rot;
            // The rotation points forward away from the camera, so subtracting forward moves the
            // object back toward the camera by pullDist.
            tm.position -= tm.forward * pullDist;
        }

        public static void CollectGarbage() {
            GC.Collect();
            Resources.UnloadUnusedAssets();
        }

        public static S_Datasheet LoadCachedDatasheet() {
            string filePath = Path.Combine(Application.persistentDataPath, CachedDatasheetFileName);
            // Any read or decode exception is caught, so a missing, unreadable or undecodable
            // file, or a null decode result, all return null.
            try {
                if (File.Exists(filePath)) {
                    byte[] buffer = File.ReadAllBytes(filePath);
                    S_Datasheet result = LCipher.DecodeObject<S_Datasheet>(buffer, GunLocalDataSerializer.CipherKey, false);
                    if (result != null) {
                        return result;
                    }
                }
            } catch {
            }

            return null;
        }

        public static void SaveCachedDatasheet(S_Datasheet data) {
            byte[] buffer = LCipher.EncodeObject(data, GunLocalDataSerializer.CipherKey, false);
            string filePath = Path.Combine(Application.persistentDataPath, CachedDatasheetFileName);
            File.WriteAllBytes(filePath, buffer);
        }

        public static void LinePrint(string fmt, params object[] args) {
            // The name changes only once per second, so two calls within the same second write to
            // the same file, and the later text replaces the earlier.
            string fileName = string.Format("Debug_{0:s}.txt", DateTime.Now);
            string text = string.Format(fmt, args);

            Debug.Log(text);

            File.WriteAllText(Path.Combine(Application.persistentDataPath, fileName), text, Encoding.UTF8);
        }
    }
}
