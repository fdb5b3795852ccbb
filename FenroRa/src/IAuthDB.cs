/*
 * Gives an observable list of authentication entries and requests to create, remove or re-password
 * one by id.
 */
using System.Collections.ObjectModel;

namespace FenroRa
{
  public interface IAuthDB
  {
    ObservableCollection<AuthDBEntry> AuthDB_List
    {
      get;
    }
    void AuthDB_Request_Remove(uint id);
    void AuthDB_Request_Create(uint id);
    void AuthDB_Request_Password(uint id, string Password);
  }
}
