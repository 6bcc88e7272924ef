/*
 * Holds a level's descriptive metadata (name, description, author, an integer rating and a date)
 * as plain get/set properties with no checks; the strings start empty, the rating at zero, and the
 * date at construction time.
 */
using System;

namespace GarroTix.Core
{
  public class LevelDescription
  {
    private string name="";
    private string description="";
    private string author="";
    private int rating = 0;
    /// <summary>
    /// DateTime.Now is evaluated once per instance, in local time, so an unset Date reports when
    /// this object was created.
    /// </summary>
    private DateTime date = DateTime.Now;

    public LevelDescription()
    {

     }

     public int Rating
     {
       get
       {
         return rating;
       }
       set
       {
         this.rating = value;
       }
     }

     public string Description
     {
       get
       {
         return description;
       }
       set
       {
         this.description = value;
       }
     }

     public string Author
     {
       get
       {
         return author;
       }
       set
       {
         this.author = value;
       }
     }

     public string Name
     {
       get
       {
         return name;
       }
       set
       {
         this.name = value;
       }
     }

     public DateTime Date
     {
       get
       {
         return date;
       }
       set
       {
         this.date = value;
       }
     }

   }
}
