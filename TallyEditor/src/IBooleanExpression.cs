/*
 * Models a boolean expression with its text and current value; it raises PropertyChanged, is
 * disposable, and is attached to an ExpressionContainer through SetOwner.
 */
using System;
using System.ComponentModel;

namespace TallyEditor
{
    public interface IBooleanExpression : IDisposable, INotifyPropertyChanged
    {
        string Expression { get; }
        bool BooleanValue { get; }

        ExpressionContainer Factory();
        bool IsTargetOnly { get; }
        void SetOwner(ExpressionContainer owner);
    }
}
