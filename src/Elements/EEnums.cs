using System;

namespace SequenceDiagram.Elements
{
    //перечисления для типов
    [Flags]
    public enum EType
    {
        LifeLine,//линия жизни
        Ending,//окончание линии жизни
        Action,//действие
        Comment,//комментарий
        Synch,//синхронное сообщение
        Asynch//засинхронное сообщение
    }

    //перечисление для типов сообщения 
    [Flags]
    public enum EMessageType
    {
        /// <summary>
        /// Values are implicit, so Synch is 0 and Asynch is 1. DrawLine treats every non-Synch
        /// value as asynchronous.
        /// </summary>
        Synch,//синхронный
        Asynch//засиинхроннный
    }

    //перечисление для ориентации сообщения
    [Flags]
    public enum EOrientation
    {
        FromLeftToRight,//слева на право
        FromRightToLeft//справа на лево
    }
}
