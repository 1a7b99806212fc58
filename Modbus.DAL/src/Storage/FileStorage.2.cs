/*
 * Implements IFileStorage with System.IO for whole-file text. Save and Load default to UTF-8 when
 * no encoding is given. Save creates a missing directory before writing, Load throws when the file
 * is absent, and Delete does nothing for a missing file.
 */
using Modbus.DAL.Contracts;
using Modbus.DAL.Properties;
using System.IO;
using System.Text;
using System;

namespace Modbus.DAL.Storage;

internal class FileStorage : IFileStorage
{
    public void Save(string textContent, string filePath, Encoding? encoding = null)
    {
        // Encoding.UTF8 has a byte order mark, which File.WriteAllText writes at the start of the
        // file.
        encoding ??= Encoding.UTF8;

        // Получаем путь к директории
        string? directory = Path.GetDirectoryName(filePath);

        // Создаём директорию, если она не существует
        if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
        {
            _ = Directory.CreateDirectory(directory);
        }

        // An existing file is overwritten.
        File.WriteAllText(filePath, textContent, encoding);
    }

    public string Load(string filePath, Encoding? encoding = null)
    {
        if (!File.Exists(filePath))
        {
            // The failure is a plain Exception whose message is formatted with the path.
            throw new Exception(string.Format(ExceptionMessages.FilePathNotFound, filePath));
        }

        encoding ??= Encoding.UTF8;

        return File.ReadAllText(filePath, encoding);
    }

    /// <summary>
    /// Deleting a missing path is a no-op rather than an error.
    /// </summary>
    public void Delete(string filePath)
    {
        if (File.Exists(filePath))
        {
            File.Delete(filePath);
        }
    }

    public bool Exists(string filePath)
    {
        return File.Exists(filePath);
    }
}
