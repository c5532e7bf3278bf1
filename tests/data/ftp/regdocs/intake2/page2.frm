<page>
<pos name='name'>20,20,160,20</pos>
<pos name='meals'>20,60,20,20</pos>
<pos name='cleaning'>110,60,20,20</pos>
<pos name='sign'>20,200,100,30</pos>
</page>
