using Modbus.DAL.Contracts;
using Modbus.DAL.Properties;
using Modbus.Domain.Aggregates.Base;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Modbus.DAL.Repositories
{

    /// <summary>
    /// Base class for the settings repositories. Aggregates are cached in memory storage by
    /// component id and read from or written to files through file storage, while subclasses supply
    /// the type-specific Deserialize and SaveToFile. Get, Exists, ForceReload and Delete work from
    /// the memory cache, so they only see aggregates already saved or loaded.
    /// </summary>
    internal abstract class Repository : IRepository
    {
        protected readonly IMemoryStorage _memoryStorage;
        protected readonly IFileStorage _fileStorage;
        protected readonly ITargetRepository _targetRepository;
        public readonly JsonSerializerOptions JsonOptions;

        protected Repository(IMemoryStorage memoryStorage, IFileStorage fileStorage, ITargetRepository targetRepository, JsonConverter converter)
        {
            _memoryStorage = memoryStorage;
            _fileStorage = fileStorage;
            _targetRepository = targetRepository;

            // Properties are written unescaped, camel-cased and indented, and the single converter
            // given by the subclass handles the aggregate type.
            JsonOptions = new()
            {
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                WriteIndented = true,
                Converters = { converter }
            };
        }

        // Methods to define specific Serializaiton
        protected abstract IAggregate Deserialize(string data, Guid componentUid);
        public abstract void SaveToFile(IAggregate model);

        public virtual void Save(IAggregate model)
        {
            // The memory copy is stored before the file is written, so if SaveToFile throws, the
            // aggregate is still cached.
            _memoryStorage.Add(model.ComponentUId, model);
            SaveToFile(model);
        }

        public IAggregate Get(Guid id) => _memoryStorage.Get(id);

        public IList<IAggregate> GetAll() => _memoryStorage.GetAll();

        public virtual void Load(Guid id, ImmutableArray<string> fileNames)
        {
            var model = LoadFromFile(id, fileNames);
            _memoryStorage.Add(id, model);
        }

        public virtual IAggregate LoadFromFile(Guid id, ImmutableArray<string> fileNames)
        {
            // Get the path of the Json Config
            var mainFile = "";
            // Only the extension is checked, ignoring case, and the last .json name in the list
            // wins; other files, such as a CSV tag list, are left to subclasses.
            foreach (var name in fileNames)
            {
                if (Path.GetExtension(name).ToLower() == ".json")
                    mainFile = name;
            }

            if (string.IsNullOrEmpty(mainFile))
                throw new Exception(string.Format(Modbus.DAL.Properties.ExceptionMessages.PathNotFound, id));

            // Load the JSON content
            string jsonString = _fileStorage!.Load(mainFile)!;

            if (string.IsNullOrEmpty(jsonString))
                throw new Exception(string.Format(Modbus.DAL.Properties.ExceptionMessages.FileIsEmpty, id));

            IAggregate model;
            // Deserialize the model based on the implementation
            try
            {
                model = Deserialize(jsonString, id);
                if (model is null)
                    throw new Exception(ExceptionMessages.JsonDeserealizationNoCompatibleError);
            }
            catch (Exception ex)
            {
                // Both parser errors and a null result end up here, wrapped with the component id
                // and the inner message.
                throw new Exception(string.Format(Modbus.DAL.Properties.ExceptionMessages.JsonDeserealizationError, id, ex.Message));
            }

            // Get file name w/o Extension on Json Path
            string fileName = Path.GetFileNameWithoutExtension(mainFile);
            // For cfg/Slave1.json the instance name becomes Slave1 and the component path cfg; a
            // bare file name gives a null directory, which is replaced with an empty string.
            var dir = Path.GetDirectoryName(mainFile);
            if (string.IsNullOrEmpty(dir))
                dir = string.Empty;

            // Set Instance name
            model.SetComponentUId(id);
            model.SetInstanceName(fileName);
            model.SetComponentPath(dir);

            return model;
        }
        public virtual void ForceReload(Guid id)
        {
            // Reloads from the aggregate's own file paths and replaces its memory entry; an id
            // that is not in memory throws.
            var aggregate = Get(id) ?? throw new InvalidOperationException(string.Format(Modbus.DAL.Properties.ExceptionMessages.ComponentNotFound, id));
            Load(id, aggregate.GetFilePath());
        }

        public virtual void Delete(Guid id)
        {
            // Files are deleted before the memory entry because DeleteFromFile finds the paths
            // through the cached aggregate.
            if (Get(id) is not null)
            {
                DeleteFromFile(id);
                _memoryStorage.Delete(id);
            }
        }

        public virtual void DeleteFromFile(Guid id)
        {
            var aggregate = Get(id);
            if (aggregate is not null)
                foreach (var path in aggregate.GetFilePath())
                    _fileStorage.Delete(path);
        }

        public bool Exists(Guid id) => Get(id) is not null;

        /// <summary>
        /// Only the in-memory cache is cleared; no files are touched.
        /// </summary>
        public virtual void Reset() => _memoryStorage.Reset();

    }
}
