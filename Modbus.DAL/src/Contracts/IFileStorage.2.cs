/*
 * Contract to write, read, delete and test for text at a file path, encoding optional.
 */
using System.Text;

namespace Modbus.DAL.Contracts;

internal interface IFileStorage
{
    void Save(string json, string path, Encoding? encoding = null);
    string Load(string path, Encoding? encoding = null);
    void Delete(string path);
    bool Exists(string path);
}
