/*
 * Wraps a method and its preset arguments as a parameterless Action in Method. This lets callers
 * that accept only Action invoke methods that take one or two arguments. The arguments are stored
 * when the wrapper is built, and Adapt passes those stored values on every call.
 */
using System;

public class P_Aciton
{
    public Action Method;
    public P_Aciton(Action method)
    {
        Method = method;
    }    
}

public class P_Aciton<T>
{
    public Action Method;
    Action<T> OrgMethod;
    T para;
    public P_Aciton(Action<T> method, T para)
    {
        OrgMethod = method;
        this.para = para;
        Method=new Action(Adapt);
    }

    public void Adapt()
    {
        OrgMethod.Invoke(para);
    }
}

public class P_Aciton<T,V>
{
    public Action Method;
    Action<T,V> OrgMethod;
    T Tpara;
    V Vpara;
    public P_Aciton(Action<T,V> method, T tpara,V vpara)
    {
        OrgMethod = method;
        Tpara = tpara;
        Vpara = vpara;
        Method = new Action(Adapt);
    }

    public void Adapt()
    {
        OrgMethod.Invoke(Tpara,Vpara);
    }
}
