namespace Brarovo.Front.Api.IxleMex.Domain.Services
{
    using System;
    using System.IO;
    using System.Linq;
    using LiteDB;
    using Models;
    using IikoWebModels;

    /// <summary>
    /// Хранилище данных плагина
    /// </summary>
    public class StorageService : IDisposable
    {
        /// <summary>
        /// Объект доступа к хранилещу данных
        /// </summary>
        private LiteDatabase liteDatabase;
        private const string collectionName = "salesPlan";
        
        /// <summary>
        /// Коллекция планов продаж
        /// </summary>
        private readonly ILiteCollection<SalesPlanStorageModel> salesPlanCollection;
        
        /// <summary>
        /// Текущий план продаж
        /// </summary>
        private SalesPlanStorageModel storedSalesPlan;
        
        /// <summary>
        /// Код терминала
        /// </summary>
        private readonly string terminalCode;

        /// <summary>
        /// Ошибка, которая возникает при работе с базой данных
        /// </summary>
        public string LastError { get; set; }

        /// <summary>
        /// Инициализация плагина
        /// </summary>
        /// <param name="dbName">Имя базы данных</param>
        /// <param name="terminalCode">Код терминала</param>
        public StorageService(string dbName, string terminalCode)
        {
            // Both null and empty names throw ArgumentNullException.
            if (String.IsNullOrEmpty(dbName))
            {
                throw new ArgumentNullException("dbName");
            }
 
            // The folder is created before the database is opened, so a path into a new folder can
            // be used.
            this.EnsureDirectoryExists(dbName);
            
            this.liteDatabase = new LiteDatabase(dbName);
            this.salesPlanCollection = this.liteDatabase.GetCollection<SalesPlanStorageModel>(StorageService.collectionName);
            
            this.terminalCode = terminalCode;
        }

        /// <summary>
        /// Инициализация плагина
        /// </summary>
        public StorageService()
        {

        }

        /// <summary>
        /// Если папки базы данных нет, создаем ее
        /// </summary>
        /// <param name="filePath">Путь к базе данных</param>
        private void EnsureDirectoryExists(string filePath)
        {
            var directory = Path.GetDirectoryName(filePath);
            // A bare file name has no directory part, so nothing is created and the path is taken
            // as relative.
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
        }

        /// <summary>
        /// Сохранить план продаж
        /// </summary>
        /// <param name="salesPlan">План продаж</param>
        public void StoreSalesPlan(IikoSalesPlan salesPlan)
        {
            try
            {
                // StoreTime keeps only the date, so the plan counts as today's for the whole day,
                // whatever time it was stored.
                this.storedSalesPlan = new SalesPlanStorageModel()
                {
                    SalesPlan = salesPlan,
                    StoreTime = DateTime.Today,
                    TerminalCode = this.terminalCode
                };

                this.salesPlanCollection.Upsert(this.storedSalesPlan);
            }
            catch(Exception error)
            {
                // Failures are not thrown. The caller has to read LastError, which keeps the last
                // message and is never cleared here.
                this.LastError = error.Message;
            }
        }

        /// <summary>
        /// Получить сохраненный план продаж
        /// </summary>
        /// <returns>План продаж</returns>
        public IikoSalesPlan GetStoredSalesPlan()
        {
            try
            {
                if(this.storedSalesPlan == null)
                {
                    // The database is read only when nothing is cached, and the first record found
                    // is taken.
                    this.storedSalesPlan = this.salesPlanCollection.FindAll().FirstOrDefault();
                }

                // This covers both no record and a record from an earlier day: a null plan
                // compares unequal to today, so null is returned.
                if (this.storedSalesPlan?.StoreTime != DateTime.Today)
                {
                    return null;
                }
                
                // A plan stored under another terminal code is not returned. Case is ignored.
                if (string.Equals(this.storedSalesPlan.TerminalCode, this.terminalCode, StringComparison.CurrentCultureIgnoreCase))
                {
                    return this.storedSalesPlan?.SalesPlan;
                }

                return null;
            }
            catch(Exception error)
            {
                this.LastError = error.Message;

                return null;
            }
        }

        /// <summary>
        /// Удалить все данные
        /// </summary>
        /// <returns>true, если успешно удален</returns>
        public bool DeleteAll()
        {
            try
            {
                // The cache is cleared first, so a later read goes to the database even if the
                // delete fails.
                this.storedSalesPlan = null;
                this.salesPlanCollection.DeleteAll();

                return true;
            }
            catch (Exception error)
            {
                this.LastError = error.Message;

                return false;
            }
        }

        /// <summary>
        /// Очистить ресурсы 
        /// </summary>
        public void Dispose()
        {
            // The parameterless constructor opens no database, so the null check is needed.
            this.liteDatabase?.Dispose();
        }
    }
}
