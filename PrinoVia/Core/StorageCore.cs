/*
 * Saves and loads single objects as JSON text files in a PCLStorage folder. Saving rejects objects
 * whose runtime type is not exactly the given type, and loading deserializes the file text back
 * into that type.
 */
using PCLStorage;
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace PrinoVia.Core
{
    public class StorageCore
    {

        /// <summary>
        /// Returns false on a type mismatch (subclasses included) or on any exception during
        /// writing; an existing file with that name is overwritten.
        /// </summary>
        public async static Task<bool> GenericSaveObject(Object wantedObj, string fileName, IFolder fileFolder, Type wantedType)
        {
            if (wantedObj.GetType() != wantedType)
                return false;

            try
            {
                IFile storeFile = await fileFolder.CreateFileAsync(fileName,
                    CreationCollisionOption.ReplaceExisting);
                string serializedObject = JsonConvert.SerializeObject(wantedObj);
                await storeFile.WriteAllTextAsync(serializedObject);

                return true;
            }
            catch
            {
                return false;
            }
        }

        public async static Task<Object> GenericGetObject(string fileName, IFolder fileFolder, Type wantedType)
        {
            // OpenIfExists creates the file when it is missing. File errors here fall outside the
            // try and propagate to the caller; only failed deserialization returns null.
            var storeFile = await fileFolder.CreateFileAsync(fileName,
                    CreationCollisionOption.OpenIfExists);
            string serializedObject = await storeFile.ReadAllTextAsync();
            Object obj = null;
            try {
                obj = JsonConvert.DeserializeObject(serializedObject, wantedType);
            } catch {
                return null;
            }

            return obj;
        }
    }
}
