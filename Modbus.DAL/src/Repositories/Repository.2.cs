/*
 * Base for the component repositories. It keeps aggregates in an in-memory store keyed by
 * component Guid and mirrors them to files. Save writes to memory first and then calls the
 * subclass's SaveToFile. Load goes through LoadFromFile, which picks the JSON file, calls the
 * subclass's Deserialize and stamps the id, instance name and folder onto the result before it is
 * cached. ForceReload, Delete and DeleteFromFile all look the aggregate up in memory first, so
 * they rely on it having been loaded or saved earlier.
 */
using Modbus.DAL.Contracts;
using Modbus.DAL.Properties;
using Modbus.Domain.Aggregates.Base;
using System.Collections.Immutable;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Modbus.DAL.Repositories
{
    internal abstract class Repository : IRepository
    {
        readonly protected IMemoryStorage _memoryStorage;
        readonly protected IFileStorage _fileStorage;
        readonly protected ITargetRepository _targetRepository;
        /// <summary>
        /// Subclasses use these options for both reading and writing, so saved files match the
        /// naming policy and converter that Deserialize expects.
        /// </summary>
        public readonly JsonSerializerOptions JsonOptions;

        protected Repository(
            IMemoryStorage memoryStorage,
            IFileStorage fileStorage,
            ITargetRepository targetRepository,
            JsonConverter converter
        )
        {
            _memoryStorage = memoryStorage;
            _fileStorage = fileStorage;
            _targetRepository = targetRepository;

            // The converter injected by the caller is the only custom converter added to these
            // options.
            JsonOptions = new JsonSerializerOptions
            {
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, // This enables the JSON to be correctly encoded
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                WriteIndented = true, // Indent JSON to makes it more redeable
                Converters = { converter }
            };
        }

        /// <summary>
        /// The component id is passed in so that subclasses can look up target data for that id
        /// while deserializing.
        /// </summary>
        protected abstract IAggregate Deserialize(string data, Guid componentUid);

        /// <summary>
        /// If SaveToFile throws, the memory store already holds the new model, so memory and disk
        /// can then differ.
        /// </summary>
        public virtual void Save(IAggregate model)
        {
            _memoryStorage.Save(model.ComponentUId, model);
            SaveToFile(model);
        }

        public abstract void SaveToFile(IAggregate model);

        public IAggregate Get(Guid id)
        {
            return _memoryStorage.Load(id);
        }

        public IEnumerable<IAggregate> GetAll()
        {
            return _memoryStorage.GetAll();
        }

        public virtual void Load(Guid id, ImmutableArray<string> fileNames)
        {
            IAggregate aggregate = LoadFromFile(id, fileNames);
            _memoryStorage.Save(id, aggregate);
        }

        /// <summary>
        /// Just load the fileContent from file but does not add to the repository yet.
        /// The Load method uses the method to Save that method to the repository.
        /// This separation is useful to create the components for the repo.
        /// </summary>
        public virtual IAggregate LoadFromFile(Guid id, ImmutableArray<string> fileNames)
        {
            // The path starts empty, so a list without any .json entry reaches the PathNotFound
            // error below.
            string? jsonFilePath = "";

            // The match is case-insensitive and the last .json entry wins. For example,
            // ["a/dev.csv", "a/Dev.JSON"] selects "a/Dev.JSON".
            foreach (string filePath in fileNames)
            {
                if (Path.GetExtension(filePath).ToLower() == ".json")
                {
                    jsonFilePath = filePath;
                }
            }

            // ERROR: Path invalid
            if (string.IsNullOrEmpty(jsonFilePath))
                throw new Exception(string.Format(ExceptionMessages.PathNotFound, id));

            var jsonFileContent = _fileStorage.Load(jsonFilePath);

            // ERROR: Empty file content
            if (string.IsNullOrEmpty(jsonFileContent)) 
                throw new Exception(string.Format(ExceptionMessages.FileIsEmpty, id));

            IAggregate model;
            // A null result is thrown inside the try block, so it is caught and rewrapped like any
            // parse failure, with its message embedded in JsonDeserealizationError.
            try
            {
                model = Deserialize(jsonFileContent, id);
                if (model == null)
                {
                    throw new Exception(ExceptionMessages.JsonDeserealizationNoCompatibleError);
                }
            }
            // ERROR: Deserialization error.
            catch (Exception e)
            {
                throw new Exception(string.Format(ExceptionMessages.JsonDeserealizationError, id, e.Message));
            }

            // For "a/Dev.JSON", the instance name becomes "Dev" and the component path becomes
            // "a". A bare file name gives no directory, which is kept as an empty string.
            string? name = Path.GetFileNameWithoutExtension(jsonFilePath);
            string? path = Path.GetDirectoryName(jsonFilePath);
            if (string.IsNullOrEmpty(path))
            {
                path = String.Empty;
            }

            // These values are set after deserialization, so the caller's id and the chosen file
            // location are the last ones written to the model.
            model.SetComponentUID(id);
            model.SetInstanceName(name);
            model.SetComponentPath(path);

            return model;
        }

        public virtual void ForceReload(Guid id)
        {
            IAggregate? aggregate = Get(id);
            if (aggregate == null)
            {
                throw new InvalidOperationException(string.Format(ExceptionMessages.ComponentNotFound, id));
            }

            // The reload reads the paths that the cached aggregate reports through GetFilePath and
            // replaces the memory entry through the possibly overridden Load.
            Load(id, aggregate.GetFilePath());
        }

        public virtual void Delete(Guid id)
        {
            // Nothing happens for an unknown id. Otherwise the files go first and the memory entry
            // second, because DeleteFromFile needs the cached aggregate to know which files to
            // remove.
            IAggregate? aggregate = Get(id);
            if (aggregate is not null)
            {
                DeleteFromFile(id);
                _memoryStorage.Delete(id);
            }
        }

        public virtual void DeleteFromFile(Guid id)
        {
            IAggregate? aggregate = Get(id);

            if (aggregate is null) return;

            var files = aggregate.GetFilePath();

            // Note: The storage method need to treat in cases of file doesn't exist.
            foreach (var fileName in files)
                _fileStorage.Delete(fileName);
        }

        public bool Exists(Guid id)
        {
            return Get(id) != null;
        }

        public virtual void Reset()
        {
            // Only the memory store is cleared; files on disk are left untouched.
            _memoryStorage.Reset();
        }
    }

}
