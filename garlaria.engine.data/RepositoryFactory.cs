/*
 * Holds one lazily created LiteDB repository for the whole process, plus the connection string
 * used to open it. The static constructor builds the string and sets a global mapper option before
 * any repository exists. Repository creates the instance on first read, and Close disposes it so
 * that the next read opens a fresh one.
 */
using System.IO;
using LiteDB;
using garlaria.engine.config;

namespace garlaria.engine.data
{
    public static class RepositoryFactory
    {
        #region Private Variables

        private static LiteRepository _repository;

        #endregion Private Variables

        #region Constructors

        static RepositoryFactory()
        {
            var databaseFileName = "garlaria.litedb";

            // explicitly avoid null db field issues
            BsonMapper.Global.EmptyStringToNull = false;

            // For a local folder D this yields Filename=D\garlaria.litedb;upgrade=true.
            DatabaseConnectionString = $"Filename={Path.Combine(Configuration.LocalFolder, databaseFileName)};upgrade=true";
        }

        #endregion Constructors

        #region Public Properties

        public static LiteRepository Repository
        {
            get
            {
                if (_repository == null)
                {
                    _repository = new LiteRepository(DatabaseConnectionString, null);
                }
                return _repository;
            }
        }

        public static string DatabaseConnectionString { get; private set; }

        #endregion Public Properties

        #region Public Methods

        public static void Close()
        {
            Repository.Dispose();
            _repository = null;
        }

        #endregion Public Methods
    }
}
